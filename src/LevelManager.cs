/*
 * Loads levels from the "levelConfig" container as Block objects, animates the transitions between
 * them, and keeps each level's crowns, each level's unlock state and a chapter unlock mask in
 * saved data. A single LevelManager in the scene is found and initialized lazily through Instance.
 * Initialize copies the materials, reads saved progress and subscribes to
 * GameManager.OnLevelCompleted. LoadLevel checks the chapter and then runs either the full
 * transition or the short one. The full transition moves blocks out, waits, then moves blocks in,
 * recording its place in levelLoadStage and levelLoadProgress so that a load started
 * mid-transition can pick up from there. On completion, crowns are scored from the move count, the
 * next level is unlocked, the solved path is drawn segment by segment, the end effect plays, and
 * the next level loads with the short transition.
 */
using Valtanix.Audio;
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using JetBrains.Annotations;

/// <summary>
/// Level ids index validLevels, and every 9 consecutive ids form one chapter, so chapterId =
/// levelId / 9. For example, level 20 is in chapter 2, and chapter 2 starts at level 18.
/// </summary>
public class LevelManager : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Set by the Instance getter the first time a LevelManager is found in the scene; Initialize
    /// runs at that point.
    /// </summary>
    private static LevelManager _instance;

    public GameObject cubePrefab;
    public GameObject startPointPrefab;
    public GameObject translationArrowPrefab;
    public GameEndEffect gameEndEffect;

    /// <summary>
    /// Each source material assigned in the inspector is cloned by Initialize into the matching
    /// Copy field. The static accessors expose only the copies, so all SetColor and SetFloat calls
    /// at runtime change the copies.
    /// </summary>
    [SerializeField]
    private Material blockMaterial;

    [SerializeField]
    private Material handleMaterial;

    [SerializeField]
    private Material pathMaterial;

    [SerializeField]
    private Material pathEffectMaterial;

    [SerializeField]
    private Material blockEffectMaterial;

    [SerializeField]
    private Material crownEffectMaterial;

    [SerializeField]
    private Material hintEffectMaterial;

    [SerializeField]
    private Material unlitTransparentMaterial;

    [SerializeField]
    private ImageEffects imageEffects;

    [SerializeField]
    private LevelEndEffect levelEndEffect;

    [SerializeField]
    private Background background;

    [SerializeField]
    private PathRenderer pathRenderer;

    [SerializeField]
    private HintRenderer hintRenderer;

    [SerializeField]
    private Transform gameplayElementsParent;

    private GameObject blockParent;

    /// <summary>
    /// Only the config levels with isUsed set, in config order. Every level id, saved-data index
    /// and LevelsCount refers to this filtered list, not to the raw config list.
    /// </summary>
    private List<Level> validLevels;

    /// <summary>
    /// Position in a whole transition, from 0 to 1. With the Times values, blocks out covers 0 to
    /// 0.4, the delay covers 0.4 to 0.6 and blocks in covers 0.6 to 1.0. AnimateBlocksIn resets it
    /// to 0 when it ends.
    /// </summary>
    private float levelLoadProgress;

    /// <summary>
    /// Written by AnimateBlocksOut, LoadLevelCoroutine and AnimateBlocksIn. It survives
    /// StopAllCoroutines, so the next LoadLevelCoroutine can see where an interrupted transition
    /// stopped.
    /// </summary>
    private LevelLoadStage levelLoadStage;

    private Level currentLevel;

    /// <summary>
    /// Live blocks of the shown level. The loaders fill it, DestroyRemovableBlocks removes entries
    /// from it, and FinalizeLevelCompletion empties it after destroying the objects.
    /// </summary>
    private List<Block> currentBlocks;

    private Material blockMaterialCopy;

    private Material handleMaterialCopy;

    private Material pathMaterialCopy;

    private Material pathEffectMaterialCopy;

    private Material blockEffectMaterialCopy;

    private Material crownEffectMaterialCopy;

    private Material hintEffectMaterialCopy;

    private Material unlitTransparentMaterialCopy;

    /// <summary>
    /// Holds the delegate that Initialize adds to GameManager.OnLevelCompleted.
    /// </summary>
    private Action onLevelCompletedHandler;

    /// <summary>
    /// One character per valid level, from '0' to '3', giving the best crown count. The whole
    /// string is saved under CrownsCompleted after each increase.
    /// </summary>
    private StringBuilder crownsCompleted;

    /// <summary>
    /// One character per level: '1' means unlocked, and IsLevelUnlocked treats any other character
    /// as locked. The whole string is saved under UnlockedLevels after each unlock.
    /// </summary>
    private StringBuilder levelsUnlocked;

    /// <summary>
    /// Bit n is set when chapter n is unlocked. It is saved under UnlockedChaptersMask.
    /// </summary>
    private int unlockedChapterMask;

    /// <summary>
    /// Count of AnimateSubPath coroutines still running. AnimatePath sets it to the path count,
    /// each sub-path decrements it when it ends, and AnimatePath waits for it to reach zero.
    /// </summary>
    private int subPathControlVal;

    /// <summary>
    /// Rate popups shown since this component was created. It is not saved, so the cap of two
    /// applies per session.
    /// </summary>
    private int thisSessionRatePopupAmount;

    /// <summary>
    /// Guards Initialize so it runs its setup once.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// -2 means nothing has been loaded yet. For example, LoadNextLevel at this point asks for
    /// level -1, which LoadLevel ignores.
    /// </summary>
    private int currentLevelId = -2;

    /// <summary>
    /// Indexed by chapter. CrownsRequiredForChapter returns the entry directly, so valid chapter
    /// indexes are 0 to 11.
    /// </summary>
    private readonly int[] crownsPerChapter = {
        0, 15, 28, 43, 60, 69, 84, 106, 135, 170, 211, 258
    };

    /// <summary>
    /// Added as a component by Initialize. It is initialized only for level id 107 and
    /// deinitialized for other level ids.
    /// </summary>
    private LastLevelManager lastLevelManager;

    #endregion



    #region Properties

    /// <summary>
    /// Raised by LoadLevelCoroutine, LoadLevelShortCoroutine and SkipLevel after currentLevel and
    /// currentLevelId are switched, before any block work.
    /// </summary>
    public event Action OnLevelLoadStart;

    public event Action OnLevelLoadFinished;



    /// <summary>
    /// Finds the scene's LevelManager on first use and initializes it. It returns null only when
    /// none exists, and every static accessor below dereferences the result without checking.
    /// </summary>
    public static LevelManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LevelManager>();
                if (_instance == null)
                {
                    return null;
                }

                _instance.Initialize();
            }

            return _instance;
        }
    }



    /// <summary>
    /// Like the other material accessors, this goes through Instance, so the first call from
    /// anywhere also runs Initialize.
    /// </summary>
    public static Material BlockMaterial
    {
        get { return Instance.blockMaterialCopy; }
    }



    public static Material HandleMaterial
    {
        get { return Instance.handleMaterialCopy; }
    }



    public static Material PathMaterial
    {
        get { return Instance.pathMaterialCopy; }
    }



    public static Material PathEffectMaterial
    {
        get { return Instance.pathEffectMaterialCopy; }
    }



    public static Material BlockEffectMaterial
    {
        get { return Instance.blockEffectMaterialCopy; }
    }



    public static Material CrownEffectMaterial
    {
        get { return Instance.crownEffectMaterialCopy; }
    }



    public static Material HintEffectMaterial
    {
        get { return Instance.hintEffectMaterialCopy; }
    }



    public static Material UnlitTransparentMaterial
    {
        get { return Instance.unlitTransparentMaterialCopy; }
    }



    /// <summary>
    /// Reads the current level, which Initialize sets to the first config entry before any load.
    /// </summary>
    public static Color BlockColor
    {
        get { return Instance.currentLevel.blockColor; }
    }



    /// <summary>
    /// Counts only the levels with isUsed set.
    /// </summary>
    public static int LevelsCount
    {
        get { return Instance.validLevels.Count; }
    }



    /// <summary>
    /// True if either store item is purchased. It reads the store directly, not the
    /// PaidLevelsUnlocked flag written by UnlockPaidChapters.
    /// </summary>
    public static bool PaidChaptersUnlocked
    {
        get
        {
            return (Core.Store.IsItemPurchased("deluxePack")
                    || Core.Store.IsItemPurchased("fullGame"));
        }
    }



    /// <summary>
    /// True as soon as any current block reports IsRemovable; false for an empty level.
    /// </summary>
    public static bool CanRemoveBlocks
    {
        get
        {
            foreach (Block block in Instance.currentBlocks)
            {
                if (block.IsRemovable)
                {
                    return true;
                }
            }

            return false;
        }
    }



    /// <summary>
    /// Creates the "Blocks" container under gameplayElementsParent on first use, with its transform
    /// reset. It is created again if the object has been destroyed.
    /// </summary>
    public static GameObject BlockParent
    {
        get
        {
            LevelManager inst = Instance;
            if (inst.blockParent == null)
            {
                inst.blockParent = new GameObject("Blocks");
                inst.blockParent.transform.parent = inst.gameplayElementsParent;
                inst.blockParent.transform.ResetTransform();
            }

            return inst.blockParent;
        }
    }



    /// <summary>
    /// Counts levels whose crown character is not '0'. For example, "0312" gives 3.
    /// </summary>
    public static int SolvedLevelsCount
    {
        get
        {
            StringBuilder sb = Instance.crownsCompleted;
            var count = 0;

            for (var i = 0; i < sb.Length; i++)
            {
                if (sb[i] != '0')
                {
                    count++;
                }
            }

            return count;
        }
    }



    /// <summary>
    /// Checkpoints of all current blocks, sorted by id after each load.
    /// </summary>
    public List<Checkpoint> CurrentLevelCheckpoints { get; private set; }

    /// <summary>
    /// Union of the blocks' camera-space bounds, computed by UpdateBounds.
    /// </summary>
    public Bounds CurrentLevelBounds { get; private set; }

    public int CurrentLevelId
    {
        get { return currentLevelId; }
    }

    public Level CurrentLevel
    {
        get { return currentLevel; }
    }
    #endregion



    #region Methods

    #region Core Adventures - Methods

    /// <summary>
    /// The order matters: validLevels must exist before LoadSavedData sizes the progress strings,
    /// and GameManager and the renderers are initialized before the event subscription lets
    /// completion handling reach them.
    /// </summary>
    void Initialize()
    {
        if (initialized) return;
        // Set before any other work. UnlockLevel and UnlockChapter, reached through LoadSavedData,
        // call Instance, which already returns this object without calling Initialize again.
        initialized = true;
        blockMaterialCopy = new Material(blockMaterial);
        handleMaterialCopy = new Material(handleMaterial);
        pathMaterialCopy = new Material(pathMaterial);
        pathEffectMaterialCopy = new Material(pathEffectMaterial);
        blockEffectMaterialCopy = new Material(blockEffectMaterial);
        crownEffectMaterialCopy = new Material(crownEffectMaterial);
        hintEffectMaterialCopy = new Material(hintEffectMaterial);
        unlitTransparentMaterialCopy = new Material(unlitTransparentMaterial);

        CurrentLevelCheckpoints = new List<Checkpoint>();
        currentBlocks = new List<Block>();
        lastLevelManager = gameObject.AddComponent<LastLevelManager>();

        LevelConfigNode levelConfig = Core.Config.GetDeserializedContainer<LevelConfigNode>("levelConfig");
        // Filters out unused levels, so saved-data positions follow the used levels only.
        validLevels = levelConfig.levels.Where(x => x.isUsed).ToList();

        LoadSavedData();

        GameManager.Instance.Initialize();
        background.Initialize();
        pathRenderer.Initialize();
        hintRenderer.Initialize();
        FindObjectOfType<Tutorial>().Initialize();

        onLevelCompletedHandler = HandleOnLevelCompleted;
        GameManager.Instance.OnLevelCompleted += onLevelCompletedHandler;

        // Indexes the unfiltered config list, and only sets currentLevel to a non-null value
        // before the first load; LoadLevelCoroutine tells the first load by currentLevelId.
        currentLevel = levelConfig.levels[0];

        Core.Audio.Play("bgMusic");
    }

    /// <summary>
    /// Rebuilds crownsCompleted, levelsUnlocked and the chapter mask from saved data. When a key is
    /// missing, it creates the defaults and writes them back through the unlock calls.
    /// </summary>
    void LoadSavedData()
    {
        crownsCompleted = new StringBuilder(validLevels.Count);
        if (DataManager.TryGetString(DataManager.DataKey.CrownsCompleted, out string crownsCompletedString))
        {
            // The saved string is used as is, so its length comes from the save, not from the
            // current level count.
            crownsCompleted.Insert(0, crownsCompletedString);
        }
        else
        {
            // With no save, this writes one '0' per used level. Capacity was requested as
            // validLevels.Count.
            for (var i = 0; i < crownsCompleted.Capacity; i++)
            {
                crownsCompleted.Append('0');
            }
        }

        // Built after crownsCompleted because UnlockLevel checks levelId against
        // crownsCompleted.Length.
        levelsUnlocked = new StringBuilder(validLevels.Count);
        if (DataManager.TryGetString(DataManager.DataKey.UnlockedLevels, out string levelsUnlockedString))
        {
            levelsUnlocked.Insert(0, levelsUnlockedString);
        }
        else
        {
            for (var i = 0; i < levelsUnlocked.Capacity; i++)
            {
                levelsUnlocked.Append('0');
            }

            // On a fresh save, level 0 starts unlocked, and its '1' is saved immediately.
            UnlockLevel(0);
        }

        // TryGetInt writes the saved mask straight into the field. When nothing is saved,
        // UnlockChapter(0) sets bit 0, unlocks level 0 and saves the mask.
        bool unlockedMaskSet = DataManager.TryGetInt(DataManager.DataKey.UnlockedChaptersMask, out unlockedChapterMask);

        if (!unlockedMaskSet)
        {
            UnlockChapter(0);
        }
    }

    /// <summary>
    /// Asks every current block to refresh its pathfinding data.
    /// </summary>
    public static void UpdatePathfinder()
    {
        List<Block> list = Instance.currentBlocks;
        for (var i = 0; i < list.Count; i++)
        {
            list[i].UpdatePathfinder();
        }
    }

    /// <summary>
    /// From the last level the clamp in LoadLevel reloads that same level, and from the -2 start it
    /// asks for level -1, which is ignored.
    /// </summary>
    public static void LoadNextLevel(bool shortLoad = false)
    {
        LoadLevel(Instance.currentLevelId + 1, shortLoad);
    }

    /// <summary>
    /// From level 0 this asks for level -1, which LoadLevel ignores.
    /// </summary>
    public static void LoadPreviousLevel(bool shortLoad = false)
    {
        LoadLevel(Instance.currentLevelId - 1, shortLoad);
    }

    /// <summary>
    /// Always uses the full transition.
    /// </summary>
    public static void ReloadLevel()
    {
        LoadLevel(Instance.currentLevelId, false, true);
    }

    /// <summary>
    /// Returns the live list, so callers see later loads and removals.
    /// </summary>
    public List<Block> GetBlocks()
    {
        return currentBlocks;
    }



    /// <summary>
    /// Tests the chapter's bit. For example, chapter 3 checks mask &amp; 8.
    /// </summary>
    public static bool IsChapterUnlocked(int chapterId)
    {
        return (Instance.unlockedChapterMask & (1 << chapterId)) != 0;
    }

    /// <summary>
    /// Unlocks the chapter's first level (chapter 2 unlocks level 18), then sets the bit and saves
    /// the mask.
    /// </summary>
    public static void UnlockChapter(int chapterId)
    {
        UnlockLevel(chapterId * 9);
        Instance.unlockedChapterMask |= (1 << chapterId);
        DataManager.SetInt(DataManager.DataKey.UnlockedChaptersMask, Instance.unlockedChapterMask);
    }



    /// <summary>
    /// Ids past the end of the saved string are logged and reported as locked.
    /// </summary>
    public static bool IsLevelUnlocked(int levelId)
    {
        LevelManager inst = Instance;
        if (levelId >= inst.levelsUnlocked.Length)
        {
            Debug.LogError($"Unlock data for requested level is out of range (requested: {levelId.ToString()} size: {inst.levelsUnlocked.Length.ToString()}).");
            return false;
        }

        return inst.levelsUnlocked[levelId] == '1';
    }

    /// <summary>
    /// Marks the level '1' and saves the whole string. The bound is crownsCompleted.Length, which
    /// matches levelsUnlocked when both strings come from the same save or from defaults.
    /// </summary>
    public static void UnlockLevel(int levelId)
    {
        LevelManager inst = Instance;
        // One past the last level is ignored silently. This is what happens when the final level
        // is completed and currentLevelId + 1 is unlocked.
        if (levelId == inst.crownsCompleted.Length)
        {
            return;
        }
        if (levelId > inst.crownsCompleted.Length)
        {
            Debug.LogError($"Crowns data attempted to be set out of range (requested: {levelId.ToString()} size: {inst.levelsUnlocked.Length.ToString()}).");
            return;
        }

        inst.levelsUnlocked[levelId] = '1';
        DataManager.SetString(DataManager.DataKey.UnlockedLevels, inst.levelsUnlocked.ToString());
    }

    /// <summary>
    /// Negative ids are ignored, and ids past the end load the last valid level. Any running load,
    /// path animation or completion sequence is stopped first, because all of them are coroutines
    /// on this component.
    /// </summary>
    public static void LoadLevel(int levelId, bool shortLoad = false, bool force = false)
    {
        LevelManager inst = Instance;
        if (levelId < 0) return;
        if (levelId > inst.validLevels.Count - 1) levelId = inst.validLevels.Count - 1;

        // Short loads skip this because they follow FinalizeLevelCompletion, which has already
        // hidden the path renderer.
        if (!shortLoad)
        {
            inst.pathRenderer.Hide();
            inst.hintRenderer.Hide();
        }

        // Also stops the load coroutine that may be mid-transition. levelLoadStage and
        // levelLoadProgress stay as they were, so the new LoadLevelCoroutine resumes from them.
        inst.StopAllCoroutines();
        // Cancels only the tweens attached to this manager's own GameObject.
        LeanTween.cancel(inst.gameObject);
        GameManager.ResetInputLock();

        // A locked chapter opens level select on that chapter instead. Nothing is loaded and
        // LastPlayedLevel is not saved.
        var chapterId = levelId / 9;
        if (!IsChapterUnlocked(chapterId))
        {
            UiManager.Instance.levelsPanel.SetPanelToShow(chapterId);
            UiManager.Instance.SwitchState(UiManager.UiState.LevelSelect);
            return;
        }
        DataManager.SetInt(DataManager.DataKey.LastPlayedLevel, levelId);
        // The short coroutine only builds and animates the new blocks in. The full one also moves
        // the old blocks out and waits through the delay.
        inst.StartCoroutine(shortLoad ? inst.LoadLevelShortCoroutine(levelId) : inst.LoadLevelCoroutine(levelId));
    }

    /// <summary>
    /// Plays the full transition. It moves the old blocks out from wherever levelLoadStage says an
    /// earlier load stopped, waits for the delay, rebuilds the blocks for the new level, moves them
    /// in, and unlocks input.
    /// </summary>
    IEnumerator LoadLevelCoroutine(int levelId)
    {
        // currentLevelId is checked before it is overwritten. Its initial -2 means nothing has been
        // shown yet, so the background is set instantly and a one-second pause follows the first
        // load.
        bool firstLoad = (currentLevelId == -2);
        // currentLevel and currentLevelId switch before any animation, so the background and the
        // events already see the new level.
        currentLevel = validLevels[levelId];
        currentLevelId = levelId;

        if (OnLevelLoadStart != null)
        {
            OnLevelLoadStart();
        }

        // Input stays locked until AnimateBlocksIn finishes.
        GameManager.LockInput();
        UiManager.Instance.gameplayPanel.moveCounter.HideInstantly();
        if (levelId != 107)
        {
            lastLevelManager.Deinitialize();
        }

        // Chooses how much of the outward phase is left, based on the stage the previous
        // transition reached.
        switch (levelLoadStage)
        {
            // No transition was running. The full one-second exit plays, and the background change
            // is instant only on the first load.
            case LevelLoadStage.NotLoading:
            {
                background.SetBackground(currentLevel.backgroundParameters, firstLoad ? 0.0f : 1.0f);

                if (currentBlocks.Count != 0)
                    yield return AnimateBlocksOut(1.0f, true);

                break;
            }
            // Interrupted while moving out. For example, at progress 0.2 the remaining fraction is
            // 1 - 0.2 / 0.4 = 0.5, so a half-length exit runs and progress continues from 0.2.
            case LevelLoadStage.BlocksOut:
            {
                background.SetBackground(currentLevel.backgroundParameters, 1.0f - levelLoadProgress);

                if (currentBlocks.Count != 0)
                    yield return AnimateBlocksOut(1.0f - levelLoadProgress / Times.LevelTransitionAnimPercentage, false);

                break;
            }
            // Interrupted while moving in. For example, at progress 0.8, partialProgress is 0.8 -
            // 0.4 - 0.2 = 0.2, and the exit runs for 0.2 / 0.4 = 0.5 of its length, without
            // smoothMovement's default of true being overridden. The background argument comes
            // back to 0.8.
            case LevelLoadStage.BlocksIn:
            {
                float partialProgress = levelLoadProgress - Times.LevelTransitionAnimPercentage - Times.LevelTransitionDelayPercentage;
                background.SetBackground(
                    currentLevel.backgroundParameters,
                    partialProgress + Times.LevelTransitionAnimPercentage + Times.LevelTransitionDelayPercentage);

                if (currentBlocks.Count != 0)
                    yield return AnimateBlocksOut(partialProgress / Times.LevelTransitionAnimPercentage);

                break;
            }
            // Interrupted during the delay. The blocks are already out, so only the background is
            // set, with 0.6.
            case LevelLoadStage.Delay:
            {
                background.SetBackground(currentLevel.backgroundParameters, Times.LevelTransitionAnimPercentage + Times.LevelTransitionDelayPercentage);
                break;
            }
        }

        // The delay advances progress from 0.4 to 0.6 over LevelTransitionDelay seconds, which is
        // 0.5.
        levelLoadStage = LevelLoadStage.Delay;
        var delayTime = 0.0f;
        while (delayTime < Times.LevelTransitionDelay)
        {
            delayTime += Time.deltaTime;
            levelLoadProgress = Times.LevelTransitionAnimPercentage +
                                delayTime / Times.LevelTransitionDelay * Times.LevelTransitionDelayPercentage;
            yield return null;
        }

        // The material copy is shared by all blocks, so the new colours apply to every block at
        // once.
        BlockMaterial.SetColor("_Color", currentLevel.blockColor);
        BlockMaterial.SetColor("_ShadowColor", currentLevel.shadowTintColor);

        // Destroys the old block objects before building the new ones from currentLevel.blocks.
        foreach (Block b in currentBlocks)
        {
            Destroy(b.gameObject);
        }

        currentBlocks.Clear();
        CurrentLevelCheckpoints.Clear();
        for (var i = 0; i < currentLevel.blocks.Count; i++)
        {
            Block b = Block.Initialize(currentLevel.blocks[i]);
            currentBlocks.Add(b);
            if (b.HasCheckpoint)
            {
                CurrentLevelCheckpoints.AddRange(b.Checkpoints);
            }
        }
        // Checkpoints are collected block by block, then sorted into id order.
        CurrentLevelCheckpoints.Sort((x, y) => x.id.CompareTo(y.id));
        // Bounds are recomputed from the new blocks before the view is reset.
        UpdateBounds();

        GameManager.ResetView();

        if (levelId == 107)
        {
            lastLevelManager.Initialize(currentBlocks);
        }

        // Progress runs from 0.6 to 1, then resets to 0 with the stage set to NotLoading.
        yield return AnimateBlocksIn();
        GameManager.UnlockInput();

        // The pause on the first load delays only OnLevelLoadFinished; input is already unlocked.
        if (firstLoad)
        {
            yield return new WaitForSeconds(1.0f);
        }

        if (OnLevelLoadFinished != null)
        {
            OnLevelLoadFinished();
        }
    }


    /// <summary>
    /// Gives the current level three crowns and unlocks the next one. It then replaces the blocks
    /// at once, with no out, delay or in animation.
    /// </summary>
    [UsedImplicitly]
    public void SkipLevel()
    {
        // Level id 107 cannot be skipped.
        if (currentLevelId == 107) return;

        MarkCrownsOnCurrentLevel(3);
        UnlockLevel(currentLevelId + 1);

        int levelId = currentLevelId + 1;

        var chapterId = levelId / 9;
        if (!IsChapterUnlocked(chapterId))
        {
            UiManager.Instance.levelsPanel.SetPanelToShow(chapterId);
            UiManager.Instance.SwitchState(UiManager.UiState.LevelSelect);
            return;
        }

        if (OnLevelLoadStart != null)
        {
            OnLevelLoadStart();
        }

        GameManager.LockInput();
        UiManager.Instance.gameplayPanel.moveCounter.HideInstantly();

        // Unlike LoadLevel, this neither stops running coroutines nor saves LastPlayedLevel.
        currentLevel = validLevels[levelId];
        currentLevelId = levelId;

        if (levelId != 107)
        {
            lastLevelManager.Deinitialize();
        }

        // The background is set with 0.0, which matches the value used by the short load.
        background.SetBackground(currentLevel.backgroundParameters, 0.0f);
        BlockMaterial.SetColor("_Color", currentLevel.blockColor);
        BlockMaterial.SetColor("_ShadowColor", currentLevel.shadowTintColor);

        foreach (Block b in currentBlocks)
        {
            Destroy(b.gameObject);
        }

        currentBlocks.Clear();
        CurrentLevelCheckpoints.Clear();
        for (var i = 0; i < currentLevel.blocks.Count; i++)
        {
            Block b = Block.Initialize(currentLevel.blocks[i]);
            currentBlocks.Add(b);
            if (b.HasCheckpoint)
            {
                CurrentLevelCheckpoints.AddRange(b.Checkpoints);
            }
        }
        CurrentLevelCheckpoints.Sort((x, y) => x.id.CompareTo(y.id));
        UpdateBounds();

        GameManager.ResetView();

        if (levelId == 107)
        {
            lastLevelManager.Initialize(currentBlocks);
        }

        GameManager.UnlockInput();

        if (OnLevelLoadFinished != null)
        {
            OnLevelLoadFinished();
        }
    }

    /// <summary>
    /// Used after FinalizeLevelCompletion. It adds blocks without destroying anything, so it
    /// expects currentBlocks and CurrentLevelCheckpoints to be empty, which FinalizeLevelCompletion
    /// leaves them.
    /// </summary>
    IEnumerator LoadLevelShortCoroutine(int levelId)
    {
        currentLevel = validLevels[levelId];
        currentLevelId = levelId;

        if (OnLevelLoadStart != null)
        {
            OnLevelLoadStart();
        }

        GameManager.LockInput();

        // Load block color and shadow
        BlockMaterial.SetColor("_Color", currentLevel.blockColor);
        BlockMaterial.SetColor("_ShadowColor", currentLevel.shadowTintColor);

        // Load background
        background.SetBackground(currentLevel.backgroundParameters, 0.0f);

        // Load blocks
        for (var i = 0; i < currentLevel.blocks.Count; i++)
        {
            // Block.Initialize builds each block from its level data. The blocks are then
            // collected, and their checkpoints gathered, as in the full load.
            Block b = Block.Initialize(currentLevel.blocks[i]);
            currentBlocks.Add(b);
            if (b.HasCheckpoint)
            {
                CurrentLevelCheckpoints.AddRange(b.Checkpoints);
            }
        }
        CurrentLevelCheckpoints.Sort((x, y) => x.id.CompareTo(y.id));
        UpdateBounds();

        GameManager.ResetView();

        if (levelId == 107)
        {
            lastLevelManager.Initialize(currentBlocks);
        }
        else
        {
            lastLevelManager.Deinitialize();
        }

        yield return AnimateBlocksIn();

        GameManager.UnlockInput();

        if (OnLevelLoadFinished != null)
        {
            OnLevelLoadFinished();
        }
    }

    /// <summary>
    /// Runs the end-of-level effect. It takes the dark image while the blocks still exist, destroys
    /// the blocks, and waits for levelEndEffect to reach phase 2. It then restores the path
    /// material and the next background and waits for phase 2 to end before clearing the lists.
    /// </summary>
    IEnumerator FinalizeLevelCompletion()
    {
        GameManager.LockInput();

        var cam = GameManager.Instance.MainCamera;
        UiManager.Instance.TriggerCrownEffect();
        GameManager.Instance.ShowCrowns();
        pathRenderer.SetMaterial(PathEffectMaterial);

        // Captured before the loop below removes the blocks.
        RenderTexture darkImage = imageEffects.GetDarkImage();

        // The blocks are deactivated at once because Destroy only takes effect later in the frame.
        foreach (Block block in currentBlocks)
        {
            block.gameObject.SetActive(false);
            Destroy(block.gameObject);
        }

        cam.backgroundColor = Color.black;
        pathRenderer.EmitParticles();

        levelEndEffect.StartBlend(darkImage);
        // Phase 0 and 1 are the blend-in. The code below runs once the phase reaches 2.
        while (levelEndEffect.Phase < 2)
        {
            yield return null;
        }

        GameManager.Instance.HideCrowns();

        PathEffectMaterial.SetFloat("_VertPush", -0.05f);
        CrownEffectMaterial.SetFloat("_VertPush", -0.1f);

        pathRenderer.SetMaterial(PathMaterial);

        // The next background is prepared only when a next level exists and is unlocked.
        if (currentLevelId + 1 < validLevels.Count && IsLevelUnlocked(currentLevelId + 1))
        {
            background.SetBackground(validLevels[currentLevelId + 1].backgroundParameters, 0.0f);
        }

        pathRenderer.Hide();

        while (levelEndEffect.Phase == 2)
        {
            yield return null;
        }

        // The block objects were destroyed above, so this only drops the references and leaves the
        // lists empty for the short load.
        currentBlocks.Clear();
        CurrentLevelCheckpoints.Clear();

        GameManager.UnlockInput();
    }

    /// <summary>
    /// Completion handler subscribed in Initialize. It scores crowns from GameManager.MovesDone,
    /// unlocks the next level, then starts either the path animation or, for level id 107, the
    /// final cutscene.
    /// </summary>
    void HandleOnLevelCompleted()
    {
        int movesForTwoCrowns = currentLevel.movesForTwoCrowns;
        int movesForOneCrown = currentLevel.movesForCrown;

        int movesDone = GameManager.Instance.MovesDone;

        // For example, with movesForTwoCrowns 10 and movesForCrown 14: 10 moves give 3 crowns, 12
        // give 2 and 15 give 1.
        if (movesDone <= movesForTwoCrowns)
        {
            MarkCrownsOnCurrentLevel(3);
        }
        else if (movesDone <= movesForOneCrown)
        {
            MarkCrownsOnCurrentLevel(2);
        }
        else
        {
            MarkCrownsOnCurrentLevel(1);
        }

        // For the last valid level this equals the string length, and UnlockLevel ignores it.
        UnlockLevel(currentLevelId + 1);
        hintRenderer.Hide();

        if (currentLevelId != 107)
        {
            StartCoroutine(AnimatePath());
        }
        else
        {
            lastLevelManager.StartFinalCutscene(pathRenderer);
        }
    }

    /// <summary>
    /// Reads the digit for the level. For example, '2' gives 2. Out-of-range ids are logged and
    /// give 0.
    /// </summary>
    public int GetCrownsForLevel(int levelId)
    {
        if (levelId >= crownsCompleted.Length)
        {
            Debug.LogError($"Crowns data for requested level is out of range (requested: {levelId.ToString()} size: {crownsCompleted.Length.ToString()}).");
            return 0;
        }

        return (int)char.GetNumericValue(crownsCompleted[levelId]);
    }

    /// <summary>
    /// Any index outside 0 to 11 throws IndexOutOfRangeException.
    /// </summary>
    public int CrownsRequiredForChapter(int chapterIndex)
    {
        return crownsPerChapter[chapterIndex];
    }

    /// <summary>
    /// Uses the same thresholds as HandleOnLevelCompleted, but saves nothing.
    /// </summary>
    public int GetCrownsForCurrentSolution()
    {
        int movesForTwoCrowns = currentLevel.movesForTwoCrowns;
        int movesForOneCrown = currentLevel.movesForCrown;

        int movesDone = GameManager.Instance.MovesDone;

        if (movesDone <= movesForTwoCrowns)
        {
            return 3;
        }

        return movesDone <= movesForOneCrown ? 2 : 1;
    }

    /// <summary>
    /// Only raises a level's crowns. A lower or equal amount changes nothing.
    /// </summary>
    void MarkCrownsOnCurrentLevel(int amount)
    {
        if (currentLevelId >= crownsCompleted.Length)
        {
            Debug.LogError($"Crowns data attempted to be set out of range (requested: {currentLevelId.ToString()} size: {levelsUnlocked.Length.ToString()}).");
            return;
        }

        int oldCrownsAmount = GetCrownsForLevel(currentLevelId);
        if (amount > oldCrownsAmount)
        {
            // For example, going from 1 crown to 3 adds 2 to GameManager.CrownsAmount.
            int crownsGained = amount - oldCrownsAmount;

            GameManager.CrownsAmount += crownsGained;
            // Adding 48, the character code of '0', turns 3 into '3'.
            crownsCompleted[currentLevelId] = (char)(amount + 48);
            DataManager.SetString(DataManager.DataKey.CrownsCompleted, crownsCompleted.ToString());
        }
    }

    /// <summary>
    /// Combines each block's bounds in camera space, using the camera rotation, into one box. With
    /// no blocks, min and max keep their starting extreme values.
    /// </summary>
    void UpdateBounds()
    {
        Quaternion rot = GameManager.Instance.CameraRotationQuaternion;
        var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        for (var i = 0; i < currentBlocks.Count; i++)
        {
            Bounds boundsCamSpace = currentBlocks[i].GetCameraSpaceBounds(rot);
            min = Vector3.Min(min, boundsCamSpace.min);
            max = Vector3.Max(max, boundsCamSpace.max);
        }

        Vector3 center = (max + min) / 2;
        // For level id 31 only, the centre is moved one unit along the x axis.
        if (currentLevelId == 31)
        {
            center += Vector3.right;
        }
        Vector3 size = max - min;
        CurrentLevelBounds = new Bounds(center, size);
    }

    /// <summary>
    /// Each block starts 18 units out, along its pivot's direction on the camera plane, and tweens
    /// back to its pivot. The coroutine waits percentTime seconds, since percentTime * 2 * 0.5
    /// equals percentTime.
    /// </summary>
    IEnumerator AnimateBlocksIn(float percentTime = 1.0f)
    {
        Camera mainCamera = GameManager.Instance.MainCamera;
        Vector3 planeNormal = mainCamera.transform.forward;

        levelLoadStage = LevelLoadStage.BlocksIn;
        for (var i = 0; i < currentBlocks.Count; i++)
        {
            var pivot = new IntVec3(currentBlocks[i].transform.position);
            Block block = currentBlocks[i];

            // The 0.3 offset gives a block at the origin the direction (0.3, 0.3, 0.3) before
            // projection, instead of a zero vector.
            Vector3 planeDir = Vector3.ProjectOnPlane(pivot + Vector3.one * 0.3f, planeNormal).normalized;
            block.transform.position += planeDir * 18.0f;

            // Each block gets 70 to 100 percent of percentTime, so all tweens finish within the
            // wait below. The final callback sets the position exactly to the pivot.
            LeanTween.move(block.gameObject, pivot, percentTime * UnityEngine.Random.Range(0.7f, 1.0f)).setEaseOutCubic().setOnComplete(() =>
            {
                block.transform.position = pivot;
            });
        }

        var ct = 0.0f;
        float duration = percentTime * 2 * 0.5f;
        while (ct < duration)
        {
            ct += Time.deltaTime;
            // Maps the elapsed time onto 0.6 to 1.0. A shorter percentTime starts partway along;
            // for example, 0.5 starts at 0.8.
            levelLoadProgress = Times.LevelTransitionAnimPercentage + Times.LevelTransitionDelayPercentage +
                            Times.LevelTransitionAnimPercentage * Mathf.Clamp01(1.0f - percentTime + ct / duration);
            yield return null;
        }

        levelLoadProgress = 0.0f;
        levelLoadStage = LevelLoadStage.NotLoading;
    }

    /// <summary>
    /// Moves each block 18 units, multiplied by the camera zoom, outward along its direction on the
    /// camera plane. It waits percentTime seconds while progress covers the last percentTime
    /// fraction of the range from 0 to 0.4.
    /// </summary>
    IEnumerator AnimateBlocksOut(float percentTime = 1.0f, bool smoothMovement = true)
    {
        Camera mainCamera = GameManager.Instance.MainCamera;
        Vector3 planeNormal = mainCamera.transform.forward;

        levelLoadStage = LevelLoadStage.BlocksOut;
        for (var i = 0; i < currentBlocks.Count; i++)
        {
            var pivot = new IntVec3(currentBlocks[i].transform.position);

            Vector3 planeDir = Vector3.ProjectOnPlane(pivot + Vector3.one * 0.3f, planeNormal).normalized;
            Vector3 end = currentBlocks[i].transform.position + planeDir * 18.0f * GameManager.CameraZoom;

            var tween = LeanTween.move(currentBlocks[i].gameObject, end, percentTime * UnityEngine.Random.Range(0.7f, 1.0f));
            if (smoothMovement)
            {
                tween.setEaseInCubic();
            }
        }

        var ct = 0.0f;
        float duration = percentTime * 2 * 0.5f;
        while (ct < duration)
        {
            ct += Time.deltaTime;
            // For example, percentTime 0.5 starts progress at 0.4 * 0.5 = 0.2 and ends it at 0.4,
            // which continues an interrupted exit.
            levelLoadProgress = Times.LevelTransitionAnimPercentage * Mathf.Clamp01(1.0f - percentTime + ct / duration);
            yield return null;
        }
    }

    /// <summary>
    /// If there are no blocks, the current level is reloaded first. The parent is then tweened back
    /// to the origin over one second.
    /// </summary>
    public void ShowBlocks()
    {
        if (currentBlocks == null || currentBlocks.Count == 0)
        {
            LoadLevel(currentLevelId, false, true);
        }

        LeanTween.move(gameplayElementsParent.gameObject, Vector3.zero, 1.0f).setEaseInOutQuad();
    }

    /// <summary>
    /// Moves the whole gameplay parent up along the camera by 2 * orthographicSize, which is the
    /// full height of the orthographic view, over one second.
    /// </summary>
    public void HideBlocks()
    {
        Camera mainCamera = GameManager.Instance.MainCamera;
        Vector3 camUp = mainCamera.transform.up;
        var height = 2.0f * mainCamera.orthographicSize;

        LeanTween.move(gameplayElementsParent.gameObject, gameplayElementsParent.position + camUp * height, 1.0f).setEaseInOutQuad();
    }

    /// <summary>
    /// The path renderer is cleared first so that PrepareToExplode can fill it. The removed blocks
    /// leave currentBlocks at once, and the fade then runs in AnimateDestroyBlocks.
    /// </summary>
    public void DestroyRemovableBlocks()
    {
        pathRenderer.ClearData();

        // Iterating backwards keeps the indexes of the unvisited entries valid after each removal.
        for (int i = currentBlocks.Count - 1; i >= 0; i--)
        {
            if (currentBlocks[i].IsRemovable)
            {
                currentBlocks[i].PrepareToExplode(pathRenderer);
                currentBlocks.Remove(currentBlocks[i]);
            }
        }

        StartCoroutine(AnimateDestroyBlocks());
    }

    /// <summary>
    /// Rebuilds the hint boxes from the current level's solution paths and shows them.
    /// </summary>
    public void PeekSolution()
    {
        UpdateHintRendererForPeek();
        hintRenderer.Show();
    }

    /// <summary>
    /// Only saves the PaidLevelsUnlocked flag; the chapter mask is not changed.
    /// </summary>
    public void UnlockPaidChapters()
    {
        DataManager.SetBool(DataManager.DataKey.PaidLevelsUnlocked, true);
    }

    /// <summary>
    /// Builds boxes from the level's stored solution paths, renders them into the texture, and
    /// clears the renderer so that no thumbnail data is left behind.
    /// </summary>
    public void GetDefaultThumbnail(int levelId, RenderTexture renderTexture)
    {
        UpdatePathRendererForThumbnail(validLevels[levelId]);
        pathRenderer.RenderThumbnail(renderTexture);
        pathRenderer.ClearData();
    }

    public void GetGlowingThumbnail(int levelId, RenderTexture renderTexture)
    {
        UpdatePathRendererForThumbnail(validLevels[levelId]);
        pathRenderer.RenderGlowingThumbnail(renderTexture);
        pathRenderer.ClearData();
    }

    /// <summary>
    /// Turns each segment of the level's paths into one persistent box. It then fits the renderer
    /// camera to the rotated extent of all points. Each path needs at least one point, because the
    /// last point is read directly.
    /// </summary>
    void UpdatePathRendererForThumbnail(Level level)
    {
        pathRenderer.ClearData();

        var boxSize = Vector3.one * 0.6f;
        var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        Quaternion rot = GameManager.Instance.CameraRotationQuaternion;
        for (var i = 0; i < level.paths.Count; i++)
        {
            List<Vector3> points = level.paths[i].points;
            // The loop stops one point before the end so that each pass handles the segment from j
            // to j + 1. The final point is added to the extent afterwards.
            for (var j = 0; j < points.Count - 1; j++)
            {
                Vector3 finalView = rot * points[j];
                min = Vector3.Min(min, finalView);
                max = Vector3.Max(max, finalView);

                Vector3 p0 = Utils.GetFlatCoords(points[j]);
                Vector3 p1 = Utils.GetFlatCoords(points[j + 1]);

                p0.z += 200;
                p1.z += 200;

                float xAbs = Mathf.Abs(p0.x - p1.x);
                float yAbs = Mathf.Abs(p0.y - p1.y);

                // Picks the axis to stretch: x for a horizontal flat segment, y for a vertical
                // one, and z when both x and y change. For example, (0,0) to (2,2) stretches z.
                Vector3 scaleMul = new Vector3(xAbs > 0.01f && yAbs < 0.01f ? 1.0f : 0.0f,
                    xAbs < 0.01f && yAbs > 0.01f ? 1.0f : 0.0f,
                    xAbs > 0.01f && yAbs > 0.01f ? 1.0f : 0.0f);

                // Length along the changing axis. It uses the x difference unless x is unchanged,
                // so the diagonal (0,0) to (2,2) gives 2.
                float dist = xAbs < 0.01f ? Mathf.Abs(p0.y - p1.y) : xAbs;

                p0 = Utils.GetWorldCoords(p0);
                // The box is centred at the segment's world-space midpoint. For example, a
                // horizontal length of 3 gives a size of (3.6, 0.6, 0.6).
                p1 = 0.5f * p0 + 0.5f * Utils.GetWorldCoords(p1);

                pathRenderer.AppendPersistentBox(p1, boxSize + scaleMul * dist);
            }

            min = Vector3.Min(min, rot * points[points.Count - 1]);
            max = Vector3.Max(max, rot * points[points.Count - 1]);
        }

        Vector3 center = (max + min) / 2;
        // Each extent is divided by its own constant, with 1 as the minimum, and the larger result
        // is used. For example, 14 wide by 8.89 tall gives max(2, 1) = 2.
        var scaleX = Mathf.Max((max.x - min.x) / 7.0f, 1);
        var scaleY = Mathf.Max((max.y - min.y) / 8.89f, 1);
        var scale = Mathf.Max(scaleX, scaleY);
        pathRenderer.SetCameraOffset(center);
        pathRenderer.SetCameraScale(scale);
    }

    /// <summary>
    /// Uses the same segment-to-box geometry as the thumbnail, applied to the current level. It
    /// uses non-persistent boxes and no camera fitting.
    /// </summary>
    void UpdateHintRendererForPeek()
    {
        hintRenderer.ClearData();

        var boxSize = Vector3.one * 0.6f;

        for (var i = 0; i < currentLevel.paths.Count; i++)
        {
            List<Vector3> points = currentLevel.paths[i].points;
            for (var j = 0; j < points.Count - 1; j++)
            {
                Vector3 p0 = Utils.GetFlatCoords(points[j]);
                Vector3 p1 = Utils.GetFlatCoords(points[j + 1]);

                p0.z += 200;
                p1.z += 200;

                float xAbs = Mathf.Abs(p0.x - p1.x);
                float yAbs = Mathf.Abs(p0.y - p1.y);

                Vector3 scaleMul = new Vector3(xAbs > 0.01f && yAbs < 0.01f ? 1.0f : 0.0f,
                    xAbs < 0.01f && yAbs > 0.01f ? 1.0f : 0.0f,
                    xAbs > 0.01f && yAbs > 0.01f ? 1.0f : 0.0f);

                float dist = xAbs < 0.01f ? Mathf.Abs(p0.y - p1.y) : xAbs;

                p0 = Utils.GetWorldCoords(p0);
                p1 = 0.5f * p0 + 0.5f * Utils.GetWorldCoords(p1);

                hintRenderer.AppendBox(p1, boxSize + scaleMul * dist);
            }
        }
    }
    #endregion

    /// <summary>
    /// Draws the solved paths after completion. It resets the view, waits for the start point to
    /// land, starts one AnimateSubPath per path, and waits for the counter to drain. It then runs
    /// FinalizeLevelCompletion inline and moves on to the next level.
    /// </summary>
    IEnumerator AnimatePath()
    {
        GameManager.LockInput();

        List<List<PathBreadcrumb>> paths = Pathfinder.Instance.Paths;
        var startPoint = FindObjectOfType<StartPoint>();
        yield return GameManager.Instance.ResetViewCoroutine();

        startPoint.DoLand();

        while (!startPoint.HasLanded)
        {
            yield return null;
        }

        ICoreAudioSource pathSound = Core.Audio.FadeIn("pathDraw", 0.5f);

        // Set before the sub-paths start. Each one decrements it once when it ends.
        subPathControlVal = paths.Count;
        float maxTime = 0.0f;
        for (var i = 0; i < paths.Count; i++)
        {
            StartCoroutine(AnimateSubPath(paths[i]));
            // The last breadcrumb's stepTime is when that sub-path finishes, so maxTime is when
            // the longest one ends.
            float tempMax = paths[i][paths[i].Count - 1].stepTime;
            if (tempMax > maxTime)
            {
                maxTime = tempMax;
            }
        }

        var ct = 0.0f;
        float audioInTime = 0.6f;

        while (subPathControlVal != 0)
        {
            ct += Time.deltaTime;
            // Fires 0.6 seconds before the longest sub-path ends. Setting ct negative keeps the ct
            // > 0 test false on the following frames.
            if (ct > 0.0f && ct > (maxTime - audioInTime))
            {
                ct = -1.0f;
                pathSound.FadeOut(0.5f);
                Core.Audio.Play("pathDone");
            }
            yield return null;
        }

        // Runs nested in this coroutine, so StopAllCoroutines in LoadLevel stops it as well.
        yield return FinalizeLevelCompletion();

        GameManager.UnlockInput();
        bool alreadyRated = DataManager.GetBool(DataManager.DataKey.HasUserRatedApp);

        // Level ids 10, 19, 28 and so on qualify, at most twice per session, and only if the user
        // has not rated. The next level then loads from the popup callback.
        if (!alreadyRated && currentLevelId > 9 && currentLevelId % 9 == 1 && thisSessionRatePopupAmount < 2)
        {
            thisSessionRatePopupAmount++;
            UiManager.Instance.ShowRateMePopup(() =>
            {
                LoadNextLevel(true);
            });
        }
        else
        {
            LoadNextLevel(true);
            AdsManager.TryShowInterstitialOnLevelEnd();
        }
    }

    /// <summary>
    /// Grows each segment's box over the time between its breadcrumbs' stepTime values. The box's
    /// near edge stays at the segment start while its length grows to the full distance, and a
    /// persistent box replaces it when the segment ends.
    /// </summary>
    IEnumerator AnimateSubPath(List<PathBreadcrumb> path)
    {
        Vector3 baseScale = Vector3.one * 0.6f;
        var ct = 0.0f;

        // A checkpoint at the end of the path gets its box immediately.
        if (path[path.Count - 1].isCheckpoint)
        {
            Vector3 p1 = Utils.GetFlatCoords(path[path.Count - 1].position);
            p1.z += 200;
            p1 = Utils.GetWorldCoords(p1);
            pathRenderer.AppendPersistentBox(p1, baseScale);
        }

        for (var i = 0; i < path.Count - 1; i++)
        {
            Vector3 p0 = Utils.GetFlatCoords(path[i].position);
            Vector3 p1 = Utils.GetFlatCoords(path[i + 1].position);

            p0.z += 200;
            p1.z += 200;

            float xAbs = Mathf.Abs(p0.x - p1.x);
            float yAbs = Mathf.Abs(p0.y - p1.y);

            Vector3 scaleMul = new Vector3(xAbs > 0.01f && yAbs < 0.01f ? 1.0f : 0.0f,
                xAbs < 0.01f && yAbs > 0.01f ? 1.0f : 0.0f,
                xAbs > 0.01f && yAbs > 0.01f ? 1.0f : 0.0f);

            float dist = xAbs < 0.01f ? Mathf.Abs(p0.y - p1.y) : xAbs;

            p0 = Utils.GetWorldCoords(p0);
            p1 = 0.5f * p0 + 0.5f * Utils.GetWorldCoords(p1);

            float startTime = path[i].stepTime;
            float endTime = path[i + 1].stepTime;
            float duration = endTime - startTime;
            // ct carries over between segments, so each segment's wait is measured against
            // absolute stepTime values from the start of the animation.
            while (ct < endTime)
            {
                if (ct >= startTime)
                {
                    var p = Mathf.Clamp01((ct - startTime) / duration);
                    var length = dist * p;
                    // For example, with dist 4 at p = 0.5, the centre is 1 unit from p0 and the
                    // length is 2.6, so the box spans from p0 - 0.3 to p0 + 2.3.
                    pathRenderer.AppendBox(Vector3.Lerp(p0, p1, p), baseScale + scaleMul * length);
                }

                ct += Time.deltaTime;
                yield return null;
            }

            pathRenderer.AppendPersistentBox(p1, baseScale + scaleMul * dist);
        }

        // Signals AnimatePath that this sub-path has finished.
        subPathControlVal--;
    }

    /// <summary>
    /// Fades the exploded blocks over one second using the block effect material, then restores the
    /// path renderer. A hint that was visible is hidden during the fade and shown again at the end.
    /// </summary>
    IEnumerator AnimateDestroyBlocks()
    {
        GameManager.LockInput();

        bool hintVisible = hintRenderer.IsVisible;

        if (hintVisible)
        {
            hintRenderer.Hide();
        }

        var timePassed = 0.0f;
        var duration = 1.0f;
        pathRenderer.SetMaterial(BlockEffectMaterial);
        pathRenderer.Show();
        while (timePassed < duration)
        {
            timePassed += Time.deltaTime;
            float p = Mathf.Clamp01(timePassed / duration);

            BlockEffectMaterial.SetFloat("_Alpha", Mathf.Lerp(1.0f, 0.0f, p));
            // The lerp factor 1.7 * p is clamped by Mathf.Lerp, so _VertPush reaches 0.52 at about
            // p = 0.59 and stays there.
            BlockEffectMaterial.SetFloat("_VertPush", Mathf.Lerp(-0.05f, 0.52f, 1.7f * p));

            yield return null;
        }

        GameManager.UnlockInput();
        pathRenderer.SetMaterial(PathMaterial);
        pathRenderer.ClearData();
        pathRenderer.Hide();

        // PeekSolution rebuilds the hint boxes from the current level before showing them again.
        if (hintVisible)
        {
            PeekSolution();
        }
    }

    public Background GetBackground() => background;

    #endregion

    #region Descendants

    /// <summary>
    /// Which part of a transition levelLoadProgress describes. A full load passes through
    /// BlocksOut, Delay and BlocksIn, then returns to NotLoading.
    /// </summary>
    private enum LevelLoadStage
    {
        NotLoading,
        BlocksOut,
        Delay,
        BlocksIn
    }

    /// <summary>
    /// With these values, the total transition is 2.5 seconds, so AnimPercentage is 0.4 and
    /// DelayPercentage is 0.2.
    /// </summary>
    public static class Times
    {
        public const float LevelTransitionAnim = 1.0f;
        public const float LevelTransitionDelay = 0.5f;
        public const float LevelTransitionTotal = LevelTransitionAnim + LevelTransitionDelay + LevelTransitionAnim;
        public const float LevelTransitionDelayPercentage = LevelTransitionDelay / LevelTransitionTotal;
        public const float LevelTransitionAnimPercentage = LevelTransitionAnim / LevelTransitionTotal;
    }

    #endregion
}
