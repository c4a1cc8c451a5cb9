/*
 * Runs a block-puzzle level editor as a scene singleton. It keeps the editable blocks, the
 * selected block, the checkpoint ids in use and the background parameters, and it routes UI button
 * calls and mouse clicks to them. Work happens in two stages. In BlockEdit, clicks select cells
 * and the arrow buttons act according to the current mode. BlockShuffle can only be entered once
 * the pathfinder accepts the level, unless the switch is forced; there, clicks trigger axes and
 * the colour panel is shown. Saving centres the blocks, serializes them with their colours,
 * background and solved paths into levelConfig, and then starts a fresh level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using uCPf;
using UnityEngine;
using UnityEngine.UI;

public class LevelEditorManager : MonoBehaviour
{
    #region Inner stuff

    /// <summary>
    /// BlockEdit builds the level's blocks; BlockShuffle moves them through their axes and enables
    /// saving.
    /// </summary>
    public enum LevelEditorStage { BlockEdit, BlockShuffle }
    /// <summary>
    /// SetMode chooses these values from explicit ints, so the order here does not matter to it.
    /// </summary>
    private enum LevelEditorMode { EditCell, EditBlock, SetCheckpoint, AddAxisR, AddAxisT, SetStartPoint }
    /// <summary>
    /// SetColorPickerMode casts an int straight to this enum, so order matters: 0 Block, 1 Shadow,
    /// 2 BackgroundTop, 3 BackgroundMid, 4 BackgroundBot.
    /// </summary>
    private enum ColorPickerMode { Block, Shadow, BackgroundTop, BackgroundMid, BackgroundBot }
    /// <summary>
    /// IsPathValid and FindSolutionPaths raise this after clearing pathfinder cells and rebuilding
    /// CurrentLevelCheckpoints, and before the path check runs.
    /// </summary>
    public event Action OnPathfinderUpdateRequested;

    #endregion
    
    #region References

    /// <summary>
    /// Set the first time Instance is read; it is never reset afterwards.
    /// </summary>
    private static LevelEditorManager _instance;
    [SerializeField] private GameObject cellPrefab;
    [SerializeField] private GameObject cubePrefab;
    public GameObject translationArrowPrefab;
    [SerializeField] private Material editorBlockMaterial;
    /// <summary>
    /// A runtime copy of the asset, so colour edits change the copy and not the shared material
    /// asset.
    /// </summary>
    private Material editorBlockMaterialCopy;
    [SerializeField] private Material editorHandleMaterial;
    private Material editorHandleMaterialCopy;
    [SerializeField] private Background background;

    /// <summary>
    /// The mode button currently highlighted green; SetMode turns it back to white before
    /// highlighting the next one.
    /// </summary>
    private Image activeImage;
    
    public GameObject hexControls;
    public Image controlCubeImage;
    public Image bAddCellImage;
    public Image bAddBlockImage;
    public Image bAddCheckpointImage;
    public Image bAddAxisR;
    public Image bAddAxisT;
    public Image bStartPointImage;
    public GameObject shufflePanel;
    public InputField distanceInputField;
    public Text stageButtonText;

    public Button saveButton;
    public Button replaceButton;
    public Button removableSwitchButton;
    public InputField saveIdField;
    public InputField placeAfterField;
    public LevelConfigNode levelConfig;

    public GameObject colorPickerPanel;
    public ColorPicker colorPicker;
    public Image bColorBlock;
    public Image bColorShadow;
    public Image bColorBgTop;
    public Image bColorBgMid;
    public Image bColorBgBot;
    public Image bBgFlat;
    public Image bBgBlock;
    public Image bBgHex;
    public Slider sTopGradient;
    public Slider sBotGradient;
    public Slider sLightStrength;
    public Slider sAlpha;
    public InputField iAlpha;

    #endregion

    #region Caches

    /// <summary>
    /// Built lazily from the material asset, not from its copy, so colour edits made in the picker
    /// don't reach it.
    /// </summary>
    private Material deselectedBlockGrayMaterial;
    private Material selectedBlockMaterial;

    #endregion
    
    #region Properties

    /// <summary>
    /// Finds the component on first use and calls Initialize once; after that the cached reference
    /// is returned.
    /// </summary>
    public static LevelEditorManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LevelEditorManager>();
                _instance.Initialize();
            }

            return _instance;
        }
    }

    public List<Checkpoint> CurrentLevelCheckpoints { get; private set; }

    public LevelEditorStage EditorStage { get; private set; }
    
    public static GameObject CellPrefab
    {
        get { return Instance.cellPrefab; }
    }

    public static GameObject CubePrefab
    {
        get { return Instance.cubePrefab; }
    }

    /// <summary>
    /// All block and shadow colour edits land on this copy, and the save and replace methods read
    /// the colours back from it.
    /// </summary>
    public static Material EditorBlockMaterial
    {
        get
        {
            var man = Instance;
            if (man.editorBlockMaterialCopy == null)
            {
                man.editorBlockMaterialCopy = new Material(man.editorBlockMaterial);
            }
            return man.editorBlockMaterialCopy;
        }
    }

    public static Material EditorHandleMaterial
    {
        get
        {
            var man = Instance;  
            if (man.editorHandleMaterialCopy == null)
            {
                man.editorHandleMaterialCopy = new Material(man.editorHandleMaterial);
            }
            return man.editorHandleMaterialCopy;
        }
    }

    /// <summary>
    /// In BlockEdit a light-grey copy is returned; in the shuffle stage the level's own block
    /// material is returned, so blocks show the chosen colour there.
    /// </summary>
    public static Material DeselectedBlockMaterial
    {
        get
        {
            var man = Instance;
            if (man.EditorStage == LevelEditorStage.BlockEdit)
            {
                if (man.deselectedBlockGrayMaterial == null)
                {
                    man.deselectedBlockGrayMaterial = new Material(man.editorBlockMaterial)
                    {
                        color = new Color(0.79f, 0.79f, 0.79f)        
                    };
                }

                return man.deselectedBlockGrayMaterial;
            }
            else
            {
                return EditorBlockMaterial;
            }
        }
    }

    /// <summary>
    /// Only the shuffle stage gets the dark highlight with a black shadow; in BlockEdit the plain
    /// level material is returned.
    /// </summary>
    public static Material SelectedBlockMaterial
    {
        get
        {
            var man = Instance;
            if (man.EditorStage == LevelEditorStage.BlockShuffle)
            {
                if (man.selectedBlockMaterial == null)
                {
                    man.selectedBlockMaterial = new Material(man.editorBlockMaterial)
                    {
                        color = new Color(0.3f, 0.3f, 0.3f, 1f)
                    };
                    man.selectedBlockMaterial.SetColor("_ShadowColor", Color.black);
                }

                return man.selectedBlockMaterial;
            }
            else
            {
                return EditorBlockMaterial;
            }
        }
    }
    
    #endregion
    
    #region Local variables

    private List<EditableBlock> currentBlocks;
    /// <summary>
    /// Holds the single-bit ids handed out by GetCheckpointId, plus any registered through
    /// AddCheckpointId.
    /// </summary>
    private List<int> usedCheckpointIds;
    private EditableBlock selectedBlock;
    private LevelEditorMode editorMode;
    private ColorPickerMode colorPickerMode;
    /// <summary>
    /// Replaced on each new level and overwritten through Copy on load; ApplyBgParamsToMaterials
    /// pushes it into both background materials.
    /// </summary>
    private Level.BackgroundParameters bgParams;
    private Material[] bgMaterials;
    private Camera mainCamera;
    private bool initialized;
    /// <summary>
    /// The alpha from the slider, stamped onto every colour that UpdateColor writes.
    /// </summary>
    private float alpha;
    /// <summary>
    /// UpdateColor compares these references to decide which button gets the green highlight.
    /// </summary>
    private List<Image> colorButtons;

    #endregion

    /// <summary>
    /// The flag guards against a second run, which would register the slider and picker listeners
    /// twice.
    /// </summary>
    private void Initialize()
    {
        if (initialized)
        {
            return;
        }
        initialized = true;

        background.Initialize();

        CurrentLevelCheckpoints = new List<Checkpoint>();
        currentBlocks = new List<EditableBlock>();
        usedCheckpointIds = new List<int>();

        mainCamera = Camera.main;

        // The list order follows ColorPickerMode, but UpdateColor matches buttons only by
        // reference.
        colorButtons = new List<Image>()
            {bColorBlock, bColorShadow, bColorBgTop, bColorBgMid, bColorBgBot};

        bgMaterials = new[] { background.StaticMaterial, background.AnimatedMaterial };
        colorPickerPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(-343f, -284.9f);

        // Setting a slider's value from code also fires these listeners, so the reset and load
        // methods push slider values back into bgParams.
        colorPicker.OnChange.AddListener(UpdateColor);
        sBotGradient.onValueChanged.AddListener(UpdateBotGradient);
        sTopGradient.onValueChanged.AddListener(UpdateTopGradient);
        sLightStrength.onValueChanged.AddListener(UpdateLightStrength);
        sAlpha.onValueChanged.AddListener(HandleAlphaSliderChanged);
    }

    /// <summary>
    /// Returns true and logs when nothing is selected; every per-block action returns early on
    /// true.
    /// </summary>
    private bool NoCellSelected()
    {
        var noneSelected = selectedBlock == null;
        if (noneSelected)
        {
            Debug.LogError($"No cell selected!");
        }

        return noneSelected;
    }

    /// <summary>
    /// Only the +X, +Y and -Z faces are accepted, the three normals pointing toward the camera's
    /// start position (100, 100, -100).
    /// </summary>
    private bool CheckpointDirectionInvalid(IntVec3 direction)
    {
        var invalid = direction != IntVec3.right && direction != IntVec3.up && direction != IntVec3.back;
        if (invalid)
        {
            Debug.LogError("Checkpoint can only be placed on one of visible planes!");
        }

        return invalid;
    }

    /// <summary>
    /// Goes through Instance so Initialize has run even if nothing touched the singleton earlier.
    /// </summary>
    private void Start() { Instance.StartNewLevelEdition(); }

    /// <summary>
    /// Destroys every tracked block, then builds a single block at the origin with its start point
    /// on the top face.
    /// </summary>
    public void StartNewLevelEdition()
    {
        foreach (var block in currentBlocks)
        {
            Destroy(block.gameObject);
        }
        currentBlocks.Clear();
        usedCheckpointIds.Clear();

        mainCamera.transform.position = new Vector3(100f, 100f, -100f);

        var firstBlock = EditableBlock.Create(IntVec3.zero);
        firstBlock.SetStartPoint(IntVec3.up);
        currentBlocks.Add(firstBlock);

        // Default background parameters; setting the sliders below fires their listeners, which
        // write the same values back into bgParams.
        bgParams = new Level.BackgroundParameters();
        SetBackgroundType((int)bgParams.type);
        sBotGradient.value = bgParams.bottomGradientSize;
        sTopGradient.value = bgParams.topGradientSize;
        sLightStrength.value = bgParams.lightStrength;
        ApplyBgParamsToMaterials();
        ResetColors();

        // Switching to BlockEdit skips path validation, so the force flag has no effect here;
        // SetMode(1) selects EditBlock.
        SetEditorStage(LevelEditorStage.BlockEdit, false);
        SetMode(1);
    }
    
    /// <summary>
    /// Looks the level up by the name in saveIdField; if no level matches, the current editor state
    /// is left untouched.
    /// </summary>
    [UsedImplicitly]
    public void LoadExistingLevel()
    {
        var levelName = saveIdField.text;
        var lvl = levelConfig.levels.FirstOrDefault(x => x.name == levelName);
        if (lvl == null)
        {
            Debug.LogError("There is no level with this name!");
            return;
        }
        
        foreach (var block in currentBlocks)
        {
            Destroy(block.gameObject);
        }
        currentBlocks.Clear();
        usedCheckpointIds.Clear();

        mainCamera.transform.position = new Vector3(100f, 100f, -100f);

        foreach (var block in lvl.blocks)
        {
            var eblock = EditableBlock.Create(block);
            currentBlocks.Add(eblock);
        }

        // Copy overwrites the existing bgParams object, so it must already exist;
        // StartNewLevelEdition creates it at Start.
        bgParams.Copy(lvl.backgroundParameters);
        SetBackgroundType((int)bgParams.type);
        sBotGradient.value = bgParams.bottomGradientSize;
        sTopGradient.value = bgParams.topGradientSize;
        sLightStrength.value = bgParams.lightStrength;
        ApplyBgParamsToMaterials();
        // Forced into the shuffle stage, skipping path validation, because a saved level is
        // assumed to be already solvable.
        SetEditorStage(LevelEditorStage.BlockShuffle, true);
        SetMode(1);
        
        // Block and shadow colours go onto the shared material copy, which DeselectedBlockMaterial
        // also returns in the shuffle stage.
        EditorBlockMaterial.color = lvl.blockColor;
        EditorBlockMaterial.SetColor("_ShadowColor", lvl.shadowTintColor);
        SetColorPickerMode(3);
        colorPicker.Show(bgParams.middleColor);
    }

    /// <summary>
    /// Serializes blocks after centring, then stores them with the colours, background and solved
    /// paths under the name in saveIdField.
    /// </summary>
    [UsedImplicitly]
    public void SaveNewLevel()
    {
        CenterLevel();
        var blocks = currentBlocks.Select(block => block.GetSerializableBlock()).ToList();
        var blockColor = EditorBlockMaterial.color;
        var shadowColor = EditorBlockMaterial.GetColor("_ShadowColor");
        var levelName = saveIdField.text;
        // FindSolutionPaths rebuilds pathfinder cells and CurrentLevelCheckpoints from the
        // serialized blocks, so it runs on the centred data.
        var level = new Level(blocks, blockColor, shadowColor, bgParams) {name = levelName, paths = FindSolutionPaths(blocks)};
        
        if (levelConfig.levels == null)
        {
            levelConfig.levels = new List<Level>();
        }

        // Duplicate names are refused; use ReplaceLevel to overwrite an existing level.
        if (levelConfig.levels.Any(x => x.name == levelName))
        {
            Debug.LogError("Level with this name already exists!");
            return;
        }
        
        var placeAfterName = placeAfterField.text;
        var placeAfterLevelIndex = -1;
        if (!string.IsNullOrEmpty(placeAfterName))
        {
            var placeAfterLevel = levelConfig.levels.FirstOrDefault(x => x.name == placeAfterName);
            if (placeAfterLevel != null)
            {
                placeAfterLevelIndex = levelConfig.levels.IndexOf(placeAfterLevel);
            }
            else
            {
                Debug.LogWarning($"There is no leve with name {placeAfterName} - adding level at the end instead");
            }
        }

        // Example: with levels [A, B, C], placing after B gives index 1, so the level is inserted
        // at 2, giving [A, B, new, C]. Placing after C (index 2, the last) appends instead.
        if (placeAfterLevelIndex == -1 || placeAfterLevelIndex >= levelConfig.levels.Count - 1)
        {
            levelConfig.levels.Add(level);
        }
        else
        {
            levelConfig.levels.Insert(placeAfterLevelIndex + 1, level);
        }
        Debug.Log("Saved. Generate config to apply changes.");
        // The editor is cleared after saving; the new level exists only in levelConfig until the
        // config is generated.
        StartNewLevelEdition();
    }

    /// <summary>
    /// Rebuilds the level from the current blocks and puts it at the same list index under the same
    /// name.
    /// </summary>
    [UsedImplicitly]
    public void ReplaceLevel()
    {
        var levelName = saveIdField.text;
        if (levelConfig.levels == null)
        {
            Debug.LogError("Level list doesn't exist, save this level as a new one.");
            return;
        }

        var targetedLevel = levelConfig.levels.FirstOrDefault(x => x.name == levelName);

        if (targetedLevel == null)
        {
            Debug.LogError("There is no level with this ID!");
            return;
        }

        var idx = levelConfig.levels.IndexOf(targetedLevel);
        CenterLevel();
        var blocks = currentBlocks.Select(block => block.GetSerializableBlock()).ToList();
        var blockColor = EditorBlockMaterial.color;
        var shadowColor = EditorBlockMaterial.GetColor("_ShadowColor");
        var level = new Level(blocks, blockColor, shadowColor, bgParams) {name = levelName, paths = FindSolutionPaths(blocks)};
        // Removing and then inserting at the same index keeps the level's place in the list.
        levelConfig.levels.RemoveAt(idx);
        levelConfig.levels.Insert(idx, level);
        Debug.Log("Saved. Generate config to apply changes.");
        StartNewLevelEdition();
    }

    private void AddCell(IntVec3 direction)
    {
        if (NoCellSelected())
        {
            return;
        }
        
        selectedBlock.AddCell(direction);
    }

    [UsedImplicitly]
    public void RemoveCell()
    {
        if (NoCellSelected())
        {
            return;
        }
        
        selectedBlock.RemoveCell();
    }

    [UsedImplicitly]
    public void ToggleRemovableStatus()
    {
        if (NoCellSelected())
        {
            return;
        }

        selectedBlock.ToggleRemovableStatus();
        UpdateRemovableButton();
    }

    /// <summary>
    /// Only drops the block from the tracked list; no GameObject is destroyed here.
    /// </summary>
    public static void RemoveBlock(EditableBlock block)
    {
        Instance.currentBlocks.Remove(block);
    }
    
    private void AddBlock(IntVec3 direction)
    {
        if (NoCellSelected())
        {
            return;
        }
        
        // A new block can't cover any face carrying a checkpoint or the start point; checkpoint
        // normals are matched against the arrow direction.
        if (selectedBlock.IsStartPoint || selectedBlock.IsCheckpoint)
        {
            for (int i = 0; i < selectedBlock.Checkpoints.Count; i++)
            {
                if (selectedBlock.Checkpoints[i].normal == direction)
                {
                    Debug.LogError("You can't place block on top of checkpoint!");
                    return;
                }
            }
        }

        // The block is placed next to the selected cell, not next to the block pivot.
        var block = EditableBlock.Create(selectedBlock.SelectedCellWorldPosition() + direction);
        currentBlocks.Add(block);

        // Mode 0 falls through to EditCell, while the selection stays on the block that was
        // selected before.
        SetMode(0);
    }

    /// <summary>
    /// Hands out the lowest free power of two, from 1 up to 512, so there are at most ten
    /// checkpoints. Returns -1 when all are taken. Example: with {1, 2, 8} used, i=0 and i=1 are
    /// taken, so i=2 gives 4, which is recorded.
    /// </summary>
    private int GetCheckpointId()
    {
        for (int i = 0; i < 10; i++)
        {
            var id = 1 << i;
            if (!usedCheckpointIds.Contains(id))
            {
                usedCheckpointIds.Add(id);
                return id;
            }
        }

        return -1;
    }

    [UsedImplicitly]
    private void SetCheckpoint(IntVec3 direction)
    {
        if (NoCellSelected())
        {
            return;
        }
        
        if (CheckpointDirectionInvalid(direction))
        {
            return;
        }

        if (selectedBlock.IsStartPoint)
        {
            // The start point is stored as the checkpoint with id 0, which GetCheckpointId never
            // hands out.
            if (selectedBlock.Checkpoints.FirstOrDefault(x => x.id == 0).normal == direction)
            {
                Debug.LogError("You cannot overwrite start point with checkpoint!");
                return;
            }
        }

        var hasOldCheckpoint = false;
        if (selectedBlock.IsCheckpoint)
        {
            hasOldCheckpoint = selectedBlock.RemoveCheckpoint(direction);
        }

        if (hasOldCheckpoint)
        {
            return;
        }

        var id = GetCheckpointId();
        if (id == -1)
        {
            Debug.LogError("Too many checkpoints!");
            return;
        }

        // When the block rejects the checkpoint, the id is returned so it isn't kept as used.
        if (!selectedBlock.SetCheckpoint(direction, id)) FreeCheckpointId(id);
    }

    /// <summary>
    /// Moves the start point to another face of the block that already holds it; blocks without it
    /// are refused.
    /// </summary>
    [UsedImplicitly]
    public void SetStartPoint(IntVec3 direction)
    {
        if (NoCellSelected())
        {
            return;
        }
        
        if (CheckpointDirectionInvalid(direction))
        {
            return;
        }

        if (!selectedBlock.IsStartPoint)
        {
            Debug.LogError("There can only be one start point!");
            return;
        }

        // A target cell taken by another block is refused before anything is cleared, so the start
        // point and any checkpoint on that face stay as they are; the block's own marker there is
        // cleared below.
        if (currentBlocks.Any(block => block != selectedBlock && block.CollidesWith(selectedBlock.Pivot + direction)))
        {
            Debug.LogError("This cell is already occupied!");
            return;
        }

        // The old start marker (id 0) is cleared first, then any checkpoint on the target face, so
        // that face ends up carrying only the start point.
        selectedBlock.RemoveCheckpoint(0);
        selectedBlock.RemoveCheckpoint(direction);
        selectedBlock.SetStartPoint(direction);   
    }

    /// <summary>
    /// Removing an id that isn't in the list does nothing.
    /// </summary>
    public static void FreeCheckpointId(int id)
    {
        Instance.usedCheckpointIds.Remove(id);
    }

    /// <summary>
    /// Skips ids already present, so the list never holds duplicates that GetCheckpointId could
    /// trip over.
    /// </summary>
    public static void AddCheckpointId(int id)
    {
        if (!Instance.usedCheckpointIds.Contains(id))
        {
            Instance.usedCheckpointIds.Add(id);
        }
    }

    /// <summary>
    /// Tests every tracked block, including any block that asks the question about itself.
    /// </summary>
    public static bool CellCollidesWithAnyBlock(IntVec3 globalPosition)
    {
        return Instance.currentBlocks.Any(block => block.CollidesWith(globalPosition));
    }

    /// <summary>
    /// Puts the picker on BackgroundMid (mode 3), restores the default block colour with a black
    /// shadow, and reapplies the background.
    /// </summary>
    private void ResetColors()
    {
        SetColorPickerMode(3);
        EditorBlockMaterial.color = new Color(0.16f, 0.91f, 0.95f);
        EditorBlockMaterial.SetColor("_ShadowColor", Color.black);
        colorPicker.Show(bgParams.middleColor);
        ApplyBgParamsToMaterials();
    }

    /// <summary>
    /// Both the static and animated background materials get identical values.
    /// </summary>
    private void ApplyBgParamsToMaterials()
    {
        for (int i = 0; i < bgMaterials.Length; i++)
        {
            var m = bgMaterials[i];
            m.SetColor("_Color", bgParams.middleColor);
            m.SetColor("_GradTop", bgParams.topColor);
            m.SetColor("_GradBot", bgParams.bottomColor);
            // Gradient sizes are clamped only on the way into the shader; bgParams keeps the raw
            // slider value. Example: 0 becomes 0.0001 and 0.8 becomes 0.5.
            m.SetFloat("_GradTopSize", Mathf.Clamp(bgParams.topGradientSize, 0.0001f, 0.5f));
            m.SetFloat("_GradBotSize", Mathf.Clamp(bgParams.bottomGradientSize, 0.0001f, 0.5f));
            m.SetFloat("_LightStrength", bgParams.lightStrength);
        }
    }

    /// <summary>
    /// Writes the picked colour to whatever ColorPickerMode targets, then highlights that target's
    /// button and dims the other four.
    /// </summary>
    private void UpdateColor(Color color)
    {
        var activeColor = new Color(0f, 1f, 0f, 0.4f);
        var notActiveColor = new Color(1f, 1f, 1f, 0.4f);
        // The slider alpha replaces the picker's alpha; with alpha 0.5, every colour written here
        // has a = 0.5.
        color.a = alpha;
        Image activeButton;
        switch (colorPickerMode)
        {
            case ColorPickerMode.BackgroundMid:
                bgParams.middleColor = color;
                ApplyBgParamsToMaterials();
                activeButton = bColorBgMid;
                break;
            case ColorPickerMode.BackgroundTop:
                bgParams.topColor = color;
                ApplyBgParamsToMaterials();
                activeButton = bColorBgTop;
                break;
            case ColorPickerMode.BackgroundBot:
                bgParams.bottomColor = color;
                ApplyBgParamsToMaterials();
                activeButton = bColorBgBot;
                break;
            case ColorPickerMode.Block:
                EditorBlockMaterial.color = color;
                activeButton = bColorBlock;
                break;
            case ColorPickerMode.Shadow:
                EditorBlockMaterial.SetColor("_ShadowColor", color);
                activeButton = bColorShadow;
                break;
            default:
                // Unreachable through SetColorPickerMode, which already throws for out-of-range
                // ints.
                throw new ArgumentOutOfRangeException();
        }

        foreach (var button in colorButtons)
        {
            button.color = button == activeButton ? activeColor : notActiveColor;
        }
    }

    private void UpdateBotGradient(float size)
    {
        bgParams.bottomGradientSize = size;
        ApplyBgParamsToMaterials();
    }

    private void UpdateTopGradient(float size)
    {
        bgParams.topGradientSize = size;
        ApplyBgParamsToMaterials();
    }

    private void UpdateLightStrength(float strength)
    {
        bgParams.lightStrength = strength;
        ApplyBgParamsToMaterials();
    }

    /// <summary>
    /// Shows alpha as 0–255 using truncation: 0.5 becomes 127. The current picker colour is then
    /// reapplied with the new alpha.
    /// </summary>
    private void HandleAlphaSliderChanged(float value)
    {
        alpha = value;
        iAlpha.text = ((int) (value * 255)).ToString();
        var c = colorPicker.color;
        c.a = alpha;
        UpdateColor(c);
    }

    /// <summary>
    /// Takes an int so a UI button can call it. The type is stored and the background object
    /// switched before the switch statement, which throws for any value besides the three handled
    /// types.
    /// </summary>
    [UsedImplicitly]
    public void SetBackgroundType(int type)
    {
        
        var activeColor = new Color(0f, 1f, 0f, 0.4f);
        var notActiveColor = new Color(1f, 1f, 1f, 0.4f);
        var bg = (Background.BackgroundType) type;
        bgParams.type = bg;

        background.SetBackgroundObject(bg);
        
        switch (bg)
        {
            case Background.BackgroundType.Flat: 
                bBgFlat.color = activeColor;
                bBgBlock.color = notActiveColor;
                bBgHex.color = notActiveColor;
                break;
            case Background.BackgroundType.Blocks:
                bBgFlat.color = notActiveColor;
                bBgBlock.color = activeColor;
                bBgHex.color = notActiveColor;
                break;
            case Background.BackgroundType.Hex:
                bBgFlat.color = notActiveColor;
                bBgBlock.color = notActiveColor;
                bBgHex.color = activeColor;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Mapping: 1 EditBlock, 2 SetCheckpoint, 3 AddAxisR, 4 AddAxisT, 5 SetStartPoint; any other
    /// value, 0 included, gives EditCell. Both axis modes share one cube tint.
    /// </summary>
    [UsedImplicitly]
    public void SetMode(int mode)
    {
        switch (mode)
        {
             case 1: 
                editorMode = LevelEditorMode.EditBlock;
                if (activeImage != null)
                {
                    activeImage.color = Color.white;
                }
                bAddBlockImage.color = Color.green;
                activeImage = bAddBlockImage;
                controlCubeImage.color = new Color(1f, .5f, .97f);
                break;
            case 2:
                editorMode = LevelEditorMode.SetCheckpoint;
                if (activeImage != null)
                {
                    activeImage.color = Color.white;
                }
                bAddCheckpointImage.color = Color.green;
                activeImage = bAddCheckpointImage;
                controlCubeImage.color = new Color(1f, .64f, .31f);
                break;
            case 3:
                editorMode = LevelEditorMode.AddAxisR;
                if (activeImage != null)
                {
                    activeImage.color = Color.white;
                }
                bAddAxisR.color = Color.green;
                activeImage = bAddAxisR;
                controlCubeImage.color = new Color(.27f, .76f, 1f);
                break;
            case 4:
                editorMode = LevelEditorMode.AddAxisT;
                if (activeImage != null)
                {
                    activeImage.color = Color.white;
                }
                bAddAxisT.color = Color.green;
                activeImage = bAddAxisT;
                controlCubeImage.color = new Color(.27f, .76f, 1f);
                break;
            case 5: 
                editorMode = LevelEditorMode.SetStartPoint;    
                if (activeImage != null)
                {
                    activeImage.color = Color.white;
                }
                bStartPointImage.color = Color.green;
                activeImage = bStartPointImage;
                controlCubeImage.color = new Color(.76f, .12f, .25f);
                break;
            default:
                editorMode = LevelEditorMode.EditCell;
                if (activeImage != null)
                {
                    activeImage.color = Color.white;
                }
                bAddCellImage.color = Color.green;
                activeImage = bAddCellImage;
                controlCubeImage.color = new Color(.48f, 1f, .4f);
                break;
        }
    }

    /// <summary>
    /// Calls without force, so entering the shuffle stage requires a valid path.
    /// </summary>
    [UsedImplicitly]
    public void ToggleStage()
    {
        var newStage = EditorStage == LevelEditorStage.BlockEdit ? LevelEditorStage.BlockShuffle : LevelEditorStage.BlockEdit;
        SetEditorStage(newStage);
    }

    /// <summary>
    /// EditorStage is assigned only at the end of each branch, so everything called before it still
    /// sees the previous stage.
    /// </summary>
    private void SetEditorStage(LevelEditorStage newStage, bool force = false)
    {
        if (newStage == LevelEditorStage.BlockShuffle)
        {
            if (!force && !IsPathValid())
            {
                Debug.LogError("You must create a valid path first!");
                return;
            }

            // The block is deselected, but the selectedBlock reference itself is kept.
            if (selectedBlock != null)
            {
                selectedBlock.DeselectBlock();
            }
            
            foreach (var block in currentBlocks)
            {
                block.SetShuffleMode();
            }

            saveButton.interactable = true;
            replaceButton.interactable = true;
            hexControls.SetActive(false);

            shufflePanel.gameObject.SetActive(true);
            colorPickerPanel.SetActive(true);
            // Opens the colour panel on BackgroundMid.
            SetColorPickerMode(3);

            stageButtonText.text = "Back (Building)";

            // SortDepth offsets blocks toward or away from the camera; ResetBlockPositions undoes
            // those offsets when returning to BlockEdit.
            SortDepth();

            EditorStage = LevelEditorStage.BlockShuffle;
        }
        else
        {
            foreach (var block in currentBlocks)
            {
                block.SetEditMode();
            }
            
            saveButton.interactable = false;
            replaceButton.interactable = false;
            hexControls.SetActive(true);

            shufflePanel.gameObject.SetActive(false);
            colorPickerPanel.SetActive(false);
            stageButtonText.text = "Shuffle";

            // Undoes depth offsets and shuffle moves, putting every block back on its pivot.
            ResetBlockPositions();

            EditorStage = LevelEditorStage.BlockEdit;
        }
    }

    [UsedImplicitly]
    public void ArrowTrigger(int dirId)
    {
        // 0 up, 1 down, 2 right, 3 left, 4 forward; any other id means back.
        var dir = dirId == 0 ? IntVec3.up :
            dirId == 1 ? IntVec3.down :
            dirId == 2 ? IntVec3.right :
            dirId == 3 ? IntVec3.left :
            dirId == 4 ? IntVec3.forward :
            IntVec3.back;

        switch (editorMode)
        {
            case LevelEditorMode.EditCell:
                AddCell(dir);
                break;
            case LevelEditorMode.EditBlock:
                AddBlock(dir);
                break;
            case LevelEditorMode.SetCheckpoint:
                SetCheckpoint(dir);
                break;
            case LevelEditorMode.AddAxisR:
                AddAxisR(dir);
                break;
            case LevelEditorMode.AddAxisT:
                // int.Parse throws on empty or non-numeric text in the distance field.
                AddAxisT(dir, int.Parse(distanceInputField.text));
                break;
            case LevelEditorMode.SetStartPoint:
                SetStartPoint(dir);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// The clicked object can be a cell or an axis; its parent EditableBlock becomes the selection.
    /// The previous block is deselected first.
    /// </summary>
    public static void SelectCell(GameObject cellGameObject)
    {
        var instance = Instance;
        
        var newBlock = cellGameObject.GetComponentInParent<EditableBlock>();

        if (instance.selectedBlock != null)
        {
            instance.selectedBlock.DeselectBlock();            
        }
        newBlock.SelectCell(cellGameObject);
        instance.selectedBlock = newBlock;
        instance.UpdateRemovableButton();
    }

    /// <summary>
    /// Collects checkpoints in block order without sorting, unlike FindSolutionPaths.
    /// </summary>
    private void UpdateCheckpointList()
    {
        CurrentLevelCheckpoints.Clear();
        foreach (var block in currentBlocks)
        {
            if (!block.IsCheckpoint && !block.IsStartPoint)
            {
                continue;
            }
            CurrentLevelCheckpoints.AddRange(block.Checkpoints);
        }
    }

    /// <summary>
    /// Needs a selected block: removable shows red "Fake", otherwise green "Real".
    /// </summary>
    private void UpdateRemovableButton()
    {
        removableSwitchButton.GetComponent<Image>().color = selectedBlock.IsRemovable ? new Color(1f, 0.51f, 0.51f) : new Color(0.51f, 1, 0.56f);
        removableSwitchButton.GetComponentInChildren<Text>().text = selectedBlock.IsRemovable ? "Fake" : "Real";
    }

    /// <summary>
    /// Order matters: cells are cleared, the checkpoint list is rebuilt and the event is raised,
    /// then every block marks its cells before validation.
    /// </summary>
    private bool IsPathValid()
    {
        Pathfinder.ClearCells();
      
        UpdateCheckpointList();
        OnPathfinderUpdateRequested?.Invoke();

        for (int i = 0; i < currentBlocks.Count; i++)
        {
            currentBlocks[i].UpdatePathfinder();
        }
        
        return  Pathfinder.IsPathValid(false);
    }

    /// <summary>
    /// The path the pathfinder finds in the saved blocks' solved pose, every block on its pivot as the
    /// game builds it, with the checkpoints sorted by id as the game sorts them. The game's hint and
    /// level thumbnails draw these points.
    /// </summary>
    private List<Level.Path> FindSolutionPaths(List<SerializableBlock> blocks)
    {
        Pathfinder.ClearCells();
        CurrentLevelCheckpoints.Clear();
        foreach (var block in blocks)
        {
            // Serialized checkpoints are placed at their block's pivot, and block cells are marked
            // at pivot plus each cell offset.
            CurrentLevelCheckpoints.AddRange(block.checkpoints.Select(c => new Checkpoint {position = block.pivot, normal = c.normal, id = c.id}));
            foreach (var cell in block.cells)
            {
                Pathfinder.MarkCell(block.pivot + cell, null);
            }
        }
        // Example: ids 4, 0, 1 become 0, 1, 4, so the start point (id 0) leads the list.
        CurrentLevelCheckpoints.Sort((x, y) => x.id.CompareTo(y.id));
        OnPathfinderUpdateRequested?.Invoke();

        // The returned bool is ignored; Paths is read as the check leaves it.
        Pathfinder.IsPathValid(false);
        return Pathfinder.Instance.Paths.Select(path => new Level.Path {points = path.Select(x => x.position).ToList()}).ToList();
    }

    /// <summary>
    /// Walks every pair (i, j &gt; i). When i is closer, j gets i's offset minus 2; when they are
    /// equal, plus 2; when i is further, j stays unchanged. Later pairs overwrite earlier results.
    /// Example: A closer than B gives B -2; then B closer than C gives C -4.
    /// </summary>
    private void SortDepth()
    {
        foreach (var block in currentBlocks)
        {
            block.sorted = false;
            block.depthOffset = 0;
        }

        for (int i = 0; i < currentBlocks.Count - 1; i++)
        {
            for (int j = i + 1; j < currentBlocks.Count; j++)
            {
                if (currentBlocks[j].sorted)
                {
                    continue;
                }

                switch (currentBlocks[i].CompareVisualDistance(currentBlocks[j]))
                {
                    case -1: //i is further
                        break;
                    case 0: //i is equal
                        currentBlocks[j].depthOffset = currentBlocks[i].depthOffset + 2;
                        break;
                    case 1: //i is closer
                        currentBlocks[j].depthOffset = currentBlocks[i].depthOffset - 2;
                        break;
                }
            }

            currentBlocks[i].sorted = true;
        }

        // The offsets are applied only after every pair has been compared.
        foreach (var block in currentBlocks)
        {
            block.MoveTowardsCamera(block.depthOffset);
        }
    }

    [UsedImplicitly]
    public void MoveBlockTowardsCamera()
    {
        if (NoCellSelected())
        {
            return;
        }
        
        // Offset and move change by the same step, so ResetBlockPositions can undo the move using
        // depthOffset.
        selectedBlock.depthOffset++;
        selectedBlock.MoveTowardsCamera(1);
    }

    [UsedImplicitly]
    public void MoveBlockAwayFromCamera()
    {
        if (NoCellSelected())
        {
            return;
        }

        selectedBlock.depthOffset--;
        selectedBlock.MoveTowardsCamera(-1);
    }

    [UsedImplicitly]
    public void ToggleArrowTweak()
    {
        if (NoCellSelected())
        {
            return;
        }
        
        selectedBlock.ToggleArrowTweak();
    }

    /// <summary>
    /// Puts every block back on its pivot, marks all axes as unmoved, then clicks random axes three
    /// times per axis. Example: 4 axes give 12 clicks; with no axes the loop never runs.
    /// </summary>
    [UsedImplicitly]
    public void AutoShuffle()
    {
        var axes = FindObjectsOfType<EditableAxis>();
        var count = axes.Length * 3;

        foreach (var block in currentBlocks)
        {
            Utils.ResetTransform(block.transform);
            block.transform.position = block.Pivot;
        }

        foreach (var a in axes)
        {
            a.SetMoved(false);
        }

        for (int i = 0; i < count; i++)
        {
            axes[UnityEngine.Random.Range(0, axes.Length)].Clicked();
        }
    }

    /// <summary>
    /// Shows the target's current colour; setting the alpha slider fires HandleAlphaSliderChanged
    /// whenever the value changes.
    /// </summary>
    [UsedImplicitly]
    public void SetColorPickerMode(int mode)
    {
        colorPickerMode = (ColorPickerMode) mode;

        Color c;
        switch (colorPickerMode)
        {
            case ColorPickerMode.BackgroundMid:
                c = bgParams.middleColor;
                break;
            case ColorPickerMode.BackgroundTop:
                c = bgParams.topColor;
                break;
            case ColorPickerMode.BackgroundBot:
                c = bgParams.bottomColor;
                break;
            case ColorPickerMode.Block:
                c = EditorBlockMaterial.color;
                break;
            case ColorPickerMode.Shadow:
                c = EditorBlockMaterial.GetColor("_ShadowColor");
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
        }

        colorPicker.Show(c);
        sAlpha.value = c.a;
    }

    /// <summary>
    /// Reverses the applied depth offset, zeroes it, then snaps each block to its pivot.
    /// </summary>
    private void ResetBlockPositions()
    {
        foreach (var block in currentBlocks)
        {
            Utils.ResetTransform(block.transform);
            block.MoveTowardsCamera(-block.depthOffset);
            block.depthOffset = 0;
            block.transform.position = block.Pivot;
        }
    }

    /// <summary>
    /// The rotation axis is added through the selected block in the arrow's direction.
    /// </summary>
    private void AddAxisR(IntVec3 direction)
    {
        if (NoCellSelected())
        {
            return;
        }
        
        selectedBlock.AddRotationAxis(direction);
    }

    /// <summary>
    /// The distance comes from distanceInputField through ArrowTrigger.
    /// </summary>
    private void AddAxisT(IntVec3 direction, int distance)
    {
        if (NoCellSelected())
        {
            return;
        }
        
        selectedBlock.AddTranslationAxis(direction, distance);
    }

    /// <summary>
    /// Shifts all pivots by the negated centre of the union of block bounds. Example: min (0,0,0)
    /// and max (4,2,2) give centre (2,1,1), so pivots move by about (-2,-1,-1).
    /// </summary>
    private void CenterLevel()
    {
        var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        foreach (var block in currentBlocks)
        {
            var bounds = block.GetBounds();
            min = Vector3.Min(min, bounds.min);
            max = Vector3.Max(max, bounds.max);
        }

        var center = (max + min) / 2;
        var centerInt = new IntVec3(-center);

        foreach (var block in currentBlocks)
        {
            // A block's shuffle displacement from its pivot is read before MoveTo and added back
            // after, so shuffled positions survive centring.
            var offset = new IntVec3(block.transform.position - block.Pivot);
            block.MoveTo(block.Pivot + centerInt);
            block.transform.position += offset;
        }
    }

    public void Update()
    {
        // Returns at once when the game isn't playing.
        if (!Application.isPlaying)
        {
            return;
        }

        // Holding the right button pans the camera in its own space by 0.15 times the mouse delta.
        if (Input.GetMouseButton(1))
        {
            var xaxis = Input.GetAxis("Mouse X");
            var yaxis = Input.GetAxis("Mouse Y");
            mainCamera.transform.Translate(new Vector3(-0.15f * xaxis, -0.15f * yaxis, 0f), Space.Self);
        }
        
        if (Input.GetAxis("Mouse ScrollWheel") > 0f)
        {
            // Zooming in stops at size 10; zooming out has no limit.
            mainCamera.orthographicSize = Mathf.Max(10f, mainCamera.orthographicSize - 1f);
        }
        if (Input.GetAxis("Mouse ScrollWheel") < 0f)
        {
            mainCamera.orthographicSize += 1f;
        }
        // The middle button restores the start zoom and camera position.
        if (Input.GetMouseButtonDown(2))
        {
            mainCamera.orthographicSize = 10f;
            mainCamera.transform.position = new Vector3(100f, 100f, -100f);
        }

        if (EditorStage == LevelEditorStage.BlockEdit)
        {
            // Rays reach 1000 units; a click that hits nothing leaves the selection unchanged.
            if (Input.GetMouseButtonDown(0))
            {
                var screenPos = Input.mousePosition;
                var ray = Camera.main.ScreenPointToRay(screenPos);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 1000f))
                {
                    var block = hit.collider.GetComponentInParent<EditableBlock>();
                    if (block != null)
                    {
                        SelectCell(hit.collider.gameObject);
                    }
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                var screenPos = Input.mousePosition;
                var ray = Camera.main.ScreenPointToRay(screenPos);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 1000f))
                {
                    // In the shuffle stage, an axis hit takes priority: the axis is triggered and
                    // then its block is selected.
                    var axis = hit.transform.GetComponentInParent<EditableAxis>();
                    if (axis != null)
                    {
                        axis.Clicked();
                        var block = axis.GetComponentInParent<EditableBlock>();
                        if (block != null)
                        {
                            SelectCell(axis.gameObject);
                        }
                    }
                    else
                    {
                        var block = hit.collider.GetComponentInParent<EditableBlock>();
                        if (block != null)
                        {
                            SelectCell(hit.collider.gameObject);
                        }
                        else if (selectedBlock != null)
                        {
                            selectedBlock.DeselectBlock();
                            selectedBlock = null;
                        }
                    }
                }
            }
        }
    }
}
