/*
 * Gameplay is driven headlessly here. Each test body runs inside Fresh.Run and starts the game
 * with Play.Game or StartWithConfig. It then feeds input as FakeInput taps, Play.Tap, Play.Solve
 * or Play.Lines script lines ("drag", "press", "wait") and steps frames through Host. Assertions
 * read the game's static managers (GameManager, LevelManager, DataManager, UiManager), the save
 * file under Play.DataPath, and the log that Play collects. The helpers at the top find the
 * handles that can be tapped, turn world points into screen points, start the game with a remote
 * config, and snapshot block poses for before/after comparisons.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// G2 move, G3 complete a level, G4 navigate and G16 progress across runs, played by taps on handles the Solver picks
/// and by presses on the game's buttons.
/// </summary>
public class GameplayTests
{
    // Handles a tap can trigger now, as the `handles` input line lists them.
    static AxisContainer[] Handles() => Object.FindObjectsOfType<AxisContainer>().Where(h => h.CanBeTriggered(h.transform)).ToArray();

    /// <summary>
    /// Projects through the game's own main camera, so a tap lands on the pixel where the object is
    /// drawn; x and y are screen pixels.
    /// </summary>
    static Vector3 ScreenPoint(Vector3 world) => GameManager.Instance.MainCamera.WorldToScreenPoint(world);

    /// <summary>
    /// Each call makes a new uniquely named temp folder holding only remoteconfig.json and hands
    /// that folder to Play.Game, so a config written by one test never reaches another.
    /// </summary>
    static void StartWithConfig(string remoteConfig)
    {
        var path = Directory.CreateTempSubdirectory("game-test").FullName;
        File.WriteAllText(Path.Combine(path, "remoteconfig.json"), remoteConfig);
        Play.Game(path);
    }

    /// <summary>
    /// One string for the local position and Euler angles of every block, in GetBlocks order;
    /// comparing two snapshots checks all blocks at once, and a changed block order also makes them
    /// differ.
    /// </summary>
    static string Poses() => string.Join(";", LevelManager.Instance.GetBlocks().Select(b => $"{b.transform.localPosition} {b.transform.localEulerAngles}"));

    /// <summary>
    /// Level index 1 is loaded, the level the "level 2" comment below refers to, so level ids are
    /// zero-based. The test walks one move through its stages: a drag gives nothing, a tap starts a
    /// move that locks input, a second tap during the move is dropped, and the move counter and
    /// slider each move by one.
    /// </summary>
    [Fact]
    public void G2_TapOnHandleMovesBlockAndCountsMove() => Fresh.Run(() =>
    {
        Play.Game();
        Play.Load(1);
        var handle = Handles()[0];
        // A handle on a different axis is needed so that a wrongly taken second tap would show as
        // that axis moving; First throws if every handle in the level shares one axis.
        var other = Handles().First(h => h.axis != handle.axis);
        var block = handle.GetComponentInParent<Block>();
        Vector3 position = block.transform.position;
        Quaternion rotation = block.transform.rotation;
        // The slider array is read from a private field by name through Host.Get, so renaming that
        // field breaks this test; the counter's slider starts at maxValue and loses one per move.
        var slider = Host.Get<Slider[]>(UiManager.Instance.gameplayPanel.moveCounter, "sliders")[2];
        var partialPath = Object.FindObjectOfType<PartialPath>().GetComponent<MeshRenderer>();
        Assert.False(partialPath.enabled);

        // A touch that ends on the handle after moving from empty space is a drag, not a tap.
        var p = ScreenPoint(handle.transform.position);
        // Drags from screen pixel (100, 300) onto the handle over 0.5 s. Invariant formatting with
        // "0" writes whole pixels with no locale-dependent separators in the script line.
        Play.Lines(FormattableString.Invariant($"drag 100 300 {p.x:0} {p.y:0} 0.5"));
        Assert.Equal(0, GameManager.Instance.MovesDone);

        FakeInput.Tap(ScreenPoint(handle.transform.position));
        // The asserts after these four frames expect the move to be still running, so the tap has
        // been handled but the move not yet ended.
        Host.RunFrames(4);
        Assert.True(handle.axis.IsMoving);
        Assert.True(GameManager.InputLocked);
        Assert.Equal(1, GameManager.Instance.MovesDone);

        // A tap on another handle while the move runs is not taken.
        FakeInput.Tap(ScreenPoint(other.transform.position));
        // Waits at most 2 s for the lock to clear; if it never does, the asserts below see the
        // state at the timeout.
        Host.RunUntil(() => !GameManager.InputLocked, 2f);
        Assert.False(other.axis.IsMoving);
        Assert.False(handle.axis.IsMoving);
        Assert.Equal(1, GameManager.Instance.MovesDone);
        Assert.Equal(slider.maxValue - 1, slider.value);
        Assert.True(partialPath.enabled); // level 2's first move opens a partial path
        // A rotating axis must turn the block by exactly 90 degrees, within 0.01; any other
        // movement type only has to change the block's world position.
        if (handle.axis.MovementType == Axis.MovementTypes.Rotation)
            Assert.Equal(90f, Quaternion.Angle(rotation, block.transform.rotation), 0.01f);
        else
            Assert.NotEqual(position, block.transform.position);
    });

    /// <summary>
    /// The rotating handle is not tapped itself; the tap goes to a visible face of the block cell
    /// under it, which must start the same move.
    /// </summary>
    [Fact]
    public void G2_TapOnBlockNextToHandleMovesIt() => Fresh.Run(() =>
    {
        Play.Game();
        Play.Load(1);
        var handle = Handles().First(h => h.axis.MovementType == Axis.MovementTypes.Rotation);
        // The middle of a visible face of the cell under the handle, 0.71 from the handle.
        Vector3 cell = handle.transform.position - 0.5f * handle.transform.up;
        var cam = GameManager.Instance.MainCamera;
        // Example: with the handle's up equal to world up, the dot products are 0, 1 and 0, so the
        // right and back directions are kept. Each one gives a face centre half a cell out, and
        // the first whose camera ray hits the "Blocks" layer wins; First throws if neither is
        // visible.
        Vector3 face = new[] { Vector3.right, Vector3.up, Vector3.back }
            .Where(d => Mathf.Abs(Vector3.Dot(d, handle.transform.up)) < 0.5f).Select(d => cell + 0.5f * d)
            .First(p => Physics.Raycast(cam.ScreenPointToRay(ScreenPoint(p)), out RaycastHit hit, 1000f) && hit.transform.gameObject.layer == LayerMask.NameToLayer("Blocks"));

        FakeInput.Tap(ScreenPoint(face));
        Host.RunFrames(4);
        Assert.True(handle.axis.IsMoving);
    });

    /// <summary>
    /// A tap within reach of a handle must not trigger it when a block covers the handle from the
    /// camera.
    /// </summary>
    [Fact]
    public void G2_HandleHiddenBehindBlockDoesNotTrigger() => Fresh.Run(() =>
    {
        Play.Game();
        Play.Load(1);
        var handle = Handles()[0];
        var cam = GameManager.Instance.MainCamera.transform;
        // A thin block just in front of the handle: a tap there lands 0.35 from the handle, within the 0.8 reach.
        var blocker = GameObject.CreatePrimitive(PrimitiveType.Cube);
        blocker.layer = LayerMask.NameToLayer("Blocks");
        // The cube is turned to face the camera and flattened along its view axis, so it covers
        // the handle on screen while staying 0.3 units in front of it.
        blocker.transform.rotation = cam.rotation;
        blocker.transform.localScale = new Vector3(1f, 1f, 0.1f);
        blocker.transform.position = handle.transform.position - 0.3f * cam.forward;
        // Checked before the tap, so the handle is shown to be blocked by visibility alone, apart
        // from the input path.
        Assert.False(handle.CanBeTriggered(handle.transform));

        FakeInput.Tap(ScreenPoint(handle.transform.position));
        Host.RunFrames(4);
        Assert.False(handle.axis.IsMoving);
        Assert.Equal(0, GameManager.Instance.MovesDone);
    });

    /// <summary>
    /// Two moves in one load count as one attempt on level 1; after a restart, the first move
    /// brings the count to two.
    /// </summary>
    [Fact]
    public void G2_AttemptCountedOncePerLevelLoad() => Fresh.Run(() =>
    {
        Play.Game();
        Play.Load(1);
        var handle = Handles()[0];
        Play.Tap(handle.transform.position);
        // Handles() is called again because the first move may have changed which handles can be
        // triggered and where they are.
        Play.Tap(Handles()[0].transform.position);
        Assert.Equal(2, GameManager.Instance.MovesDone);
        Assert.Equal(1, DataManager.GetAttemptsCount(1));

        Play.Lines("press RestartButton");
        Assert.Equal(0, GameManager.Instance.MovesDone);
        Play.Tap(Handles()[0].transform.position);
        Assert.Equal(2, DataManager.GetAttemptsCount(1));
    });

    /// <summary>
    /// Solving level 0 loads level 1 and unlocks only that one. The save keeps one character per
    /// level: "30…" gives level 0 three crowns and level 1 none, and "110…" marks levels 0 and 1
    /// unlocked.
    /// </summary>
    [Fact]
    public void G3_SolvingLevelSavesCrownsUnlocksAndLoadsNext() => Fresh.Run(() =>
    {
        Play.Game();
        Play.Solve();
        Assert.Equal(1, LevelManager.Instance.CurrentLevelId);
        Assert.NotEmpty(Handles());
        Assert.False(GameManager.InputLocked);
        Assert.Equal(3, LevelManager.Instance.GetCrownsForLevel(0));
        Assert.Equal(3, GameManager.CrownsAmount);
        Assert.True(LevelManager.IsLevelUnlocked(1));
        Assert.False(LevelManager.IsLevelUnlocked(2));
        string save = File.ReadAllText(Path.Combine(Play.DataPath, "save.json"));
        Assert.Contains("\"CrownsCompleted\":\"30", save);
        Assert.Contains("\"UnlockedLevels\":\"110", save);
        Assert.Contains("LevelSolutionCrowns=3", Play.Log.ToString());
    });

    // Crowns: 3 at or below movesForTwoCrowns, 2 at or below movesForCrown, else 1. The limits are set around the
    // fewest moves (the Solver's), which the level is then solved in.
    [Theory]
    [InlineData(0, 2, 3)]
    [InlineData(-1, 0, 2)]
    [InlineData(-1, -1, 1)]
    public void G3_CrownsByMovesAgainstLevelLimits(int twoCrownsOffset, int oneCrownOffset, int crowns) => Fresh.Run(() =>
    {
        Play.Game();
        // The fewest moves is the total step count of the Solver's solution, which Play.Solve then
        // plays.
        int moves = Solver.SolveLevel().Sum(s => s.Count);
        // The level data is edited in place, so the new limits apply to the solve that follows.
        // Trace: offsets (0, 2) put the two-crown limit at the move count, giving 3; (-1, 0) pass
        // only the one-crown limit, giving 2; (-1, -1) pass neither, giving 1.
        var level = LevelManager.Instance.CurrentLevel;
        (level.movesForTwoCrowns, level.movesForCrown) = (moves + twoCrownsOffset, moves + oneCrownOffset);
        Play.Solve();
        Assert.Equal(crowns, LevelManager.Instance.GetCrownsForLevel(0));
        Assert.Equal(crowns, GameManager.CrownsAmount);
    });

    [Fact]
    public void G3_ReplayKeepsBestCrownsAndAddsOnlyTheGain() => Fresh.Run(() =>
    {
        Play.Game();
        // The original limits are kept so they can be restored for the second solve. Limits of 0
        // force 1 crown, given that the Solver's solution takes at least one move.
        var level = LevelManager.Instance.CurrentLevel;
        (int two, int one) = (level.movesForTwoCrowns, level.movesForCrown);
        (level.movesForTwoCrowns, level.movesForCrown) = (0, 0);
        Play.Solve();
        Assert.Equal(1, GameManager.CrownsAmount);

        (level.movesForTwoCrowns, level.movesForCrown) = (two, one);
        // Replaying with the real limits earns 3. The total goes from 1 to 3 because only the gain
        // of 2 over the stored best is added.
        Play.Load(0);
        Play.Solve();
        Assert.Equal(3, LevelManager.Instance.GetCrownsForLevel(0));
        Assert.Equal(3, GameManager.CrownsAmount);

        (level.movesForTwoCrowns, level.movesForCrown) = (0, 0);
        // A worse replay (1 crown) keeps the stored 3 and leaves the total unchanged.
        Play.Load(0);
        Play.Solve();
        Assert.Equal(3, LevelManager.Instance.GetCrownsForLevel(0));
        Assert.Equal(3, GameManager.CrownsAmount);
    });

    // After the 2nd level of a chapter past the first the rate-me popup replaces the interstitial (interval 0: one at
    // every level end), at most twice a session and never once rated.
    [Theory]
    [InlineData(false, "popup,popup,ad")]
    [InlineData(true, "ad,ad,ad")]
    public void G3_RateMePopupReplacesInterstitialAfterSecondLevelOfLaterChapter(bool rated, string shown) => Fresh.Run(() =>
    {
        // Both remote-config values are set to 0, and the config is written before the game starts
        // so it applies from the first level end.
        StartWithConfig("{\"INTERSTITIAL_LEVEL_END_INTERVAL\": 0, \"INTERSTITIAL_FREE_SESSIONS\": 0}");
        DataManager.SetBool(DataManager.DataKey.HasUserRatedApp, rated);
        // Chapter 1 holds levels 9 to 17 (chapter times 9, as the unlock tests use), so level 10
        // is its second level.
        LevelManager.UnlockChapter(1);
        var seen = new string[3];
        for (int i = 0; i < 3; i++)
        {
            // Every round reloads level 10, so all three rounds end that same level. Interstitials
            // are detected by the log count growing across the solve.
            Play.Load(10);
            int ads = Play.Count("Adverts: interstitial");
            Play.Solve();
            // The popup is checked before the ad count, so a round that shows the popup records
            // "popup" even if an ad was also logged.
            seen[i] = UiManager.Instance.gameplayPanel.RateMePopupVisible ? "popup" : Play.Count("Adverts: interstitial") > ads ? "ad" : "none";
            // While the popup is open the game stays on level 10; only after it is cancelled does
            // level 11 load.
            if (seen[i] == "popup")
            {
                Assert.Equal(10, LevelManager.Instance.CurrentLevelId);
                Play.Lines("press RateMeCancelButton");
            }
            Assert.Equal(11, LevelManager.Instance.CurrentLevelId);
        }
        Assert.Equal(shown, string.Join(",", seen));
    });

    /// <summary>
    /// From level 0: Next gives 1, Previous gives 0, and Next again ends on level 1, where both
    /// restart routes must reset the move count and every block pose.
    /// </summary>
    [Fact]
    public void G4_NavMenuNextPreviousAndRestart() => Fresh.Run(() =>
    {
        Play.Game();
        Play.Lines("press NavMenuButton", "press NextLevelButton");
        Assert.Equal(1, LevelManager.Instance.CurrentLevelId);
        Play.Lines("press PrevLevelButton");
        Assert.Equal(0, LevelManager.Instance.CurrentLevelId);
        Play.Lines("press NextLevelButton");

        string start = Poses();
        Play.Tap(Handles()[0].transform.position);
        Assert.NotEqual(start, Poses());
        Play.Lines("press RestartButton");
        Assert.Equal(1, LevelManager.Instance.CurrentLevelId);
        Assert.Equal(0, GameManager.Instance.MovesDone);
        Assert.Equal(start, Poses());

        Play.Tap(Handles()[0].transform.position);
        Play.Lines("press NavMenuButton", "press NavRestartButton");
        Assert.Equal(1, LevelManager.Instance.CurrentLevelId);
        Assert.Equal(0, GameManager.Instance.MovesDone);
        Assert.Equal(start, Poses());
    });

    /// <summary>
    /// Level 8 is the last of chapter 0, and chapter 1 is still locked. Next then opens level
    /// select on page 1 instead of loading level 9, and level 8 stays current and saved as last
    /// played.
    /// </summary>
    [Fact]
    public void G4_LevelOfLockedChapterOpensLevelSelectThere() => Fresh.Run(() =>
    {
        Play.Game();
        Play.Load(8);
        Play.Lines("press BrickTutorial", "press NavMenuButton", "press NextLevelButton");
        Assert.Equal(UiManager.UiState.LevelSelect, UiManager.CurrentState);
        // The page index is read from a private field by name.
        Assert.Equal(1, Host.Get<int>(UiManager.Instance.levelsPanel, "currentPanelId"));
        Assert.Equal(8, LevelManager.Instance.CurrentLevelId);
        Assert.Equal(8, DataManager.GetInt(DataManager.DataKey.LastPlayedLevel));

        // Solving level 9 opens it too, with no blocks left; a tile's level is then made while the gameplay view slides
        // back, and still lands on its places.
        Play.Lines("press MenuButton");
        Play.Solve();
        // TileButton numbers are 1-based, so on page 0 tile 1 starts level 0. The 3 s waits let
        // the solve's transition and the slide back finish.
        Play.Lines("wait 3", "press LeftArrowButton", "press TileButton 1", "wait 3");
        // Each block's expected world position is its pivot plus start offset from the level data,
        // compared element by element, so spawn order must match the data's block order.
        Assert.Equal(LevelManager.Instance.CurrentLevel.blocks.Select(b => (Vector3) (b.pivot + b.startPositionOffset)),
            LevelManager.Instance.GetBlocks().Select(b => b.transform.position));
    });

    /// <summary>
    /// A second Next press 0.5 s into the first load interrupts it; the game must end on level 2 (0
    /// → 1 → 2) and resume the new load from the interrupted stage.
    /// </summary>
    [Fact]
    public void G4_LoadInterruptedByAnotherResumesFromItsStage() => Fresh.Run(() =>
    {
        Play.Game();
        Play.Lines("press NavMenuButton");
        Assert.True(Ui.Press("NextLevelButton"));
        Host.RunSeconds(0.5f);
        bool done = false;
        // Subscribed after the first press, so done marks whichever load finishes next; the level
        // id of 2 shows that it is the second load.
        LevelManager.Instance.OnLevelLoadFinished += () => done = true;
        Assert.True(Ui.Press("NextLevelButton"));
        float start = Time.time;
        Assert.True(Host.RunUntil(() => done, 5f));
        Assert.Equal(2, LevelManager.Instance.CurrentLevelId);
        // The block count equals the level's data, so the interrupted load left no extra blocks
        // behind.
        Assert.Equal(LevelManager.Instance.CurrentLevel.blocks.Count, Object.FindObjectsOfType<Block>().Length);
        // The rest of the fly-out (0.5 s), the delay (0.5 s) and the fly-in (1 s), not a whole 2.5 s transition.
        Assert.InRange(Time.time - start, 1.9f, 2.1f);
    });

    /// <summary>
    /// Two Fresh contexts run one after the other. Static state from the first is unloaded with its
    /// context, so whatever the second run sees had to come through the stored save.
    /// </summary>
    [Fact]
    public void G16_ProgressSurvivesASecondRunOnTheSameSave()
    {
        Fresh.Run(() =>
        {
            Play.Game();
            Play.Solve();
            LevelManager.UnlockChapter(1);
            GameManager.Instance.AddHintPowerups(2);
            GameManager.Instance.AddBrickPowerups(1);
            Play.Lines("press NavMenuButton", "press MuteButton");
            Play.Load(3);
            // One frame runs after loading level 3, before the first context is unloaded.
            Host.RunFrames(1);
        });
        Fresh.Run(() =>
        {
            // The second run starts from the folder named by the GAME_DATA_PATH environment
            // variable.
            Play.Game(Environment.GetEnvironmentVariable("GAME_DATA_PATH"));
            Assert.Equal(3, LevelManager.Instance.CurrentLevelId);
            Assert.Equal(3, LevelManager.Instance.GetCrownsForLevel(0));
            Assert.Equal(3, GameManager.CrownsAmount);
            Assert.True(LevelManager.IsLevelUnlocked(1));
            Assert.True(LevelManager.IsChapterUnlocked(1));
            Assert.Equal(2, GameManager.HintPowerupsAmount);
            Assert.Equal(1, GameManager.BrickPowerupsAmount);
            // Only bit 0 of the passed-tutorials mask is checked.
            Assert.Equal(1, DataManager.GetInt(DataManager.DataKey.TutorialsPassed) & 1);
            // The second start counts as session 2. The single attempt on level 0 comes from the
            // first run's solve.
            Assert.Equal(2, GameManager.SessionNumber);
            Assert.Equal(1, DataManager.GetAttemptsCount(0));
            Assert.True(GameManager.IsGameMuted);
        });
    }
}
