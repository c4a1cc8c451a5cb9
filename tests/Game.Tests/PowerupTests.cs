/*
 * Tests for the hint and brick powerups and for the tutorials, each run in a fresh game with a
 * save of its own. PlayLevel starts the game and opens a level, and the item counts are read back
 * from Core.Store. Solve taps the handles on screen that match the Solver's moves, so every move
 * goes through the same input path a player uses. The checks read the game's state objects, the
 * hint renderer and the captured log, where analytics events show up as "Analytics: event <name>"
 * lines.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using Object = UnityEngine.Object;

public class PowerupTests
{
    /// <summary>Taps the handles of the Solver's moves (by default: of the whole level).</summary>
    static void Solve(params Block[] blocks)
    {
        // With no blocks given, this walks the Solver's stacks for the whole level. Otherwise it
        // asks SolveBlock for each block and drops any block that gets null back. The stacks are
        // popped, so each one is used up.
        foreach (var moves in blocks.Length == 0 ? Solver.SolveLevel() : blocks.Select(b => Solver.SolveBlock(b)).Where(m => m != null))
            while (moves.Count > 0)
            {
                var axis = moves.Pop();
                // The tap goes to the first handle on that axis that can be triggered right now.
                // First throws if there is none, which fails the test.
                Play.Tap(Object.FindObjectsOfType<AxisContainer>().First(c => c.axis == axis && c.CanBeTriggered(c.transform)).transform.position);
            }
    }

    /// <summary>Starts the game and loads level id <paramref name="levelId"/> as the nav menu does.</summary>
    static void PlayLevel(int levelId, int tutorialsPassed = 327)
    {
        // The default of 327 has the same bits as 7 | 1 << 6 | 1 << 8, and in the G14 test below
        // that value turns off the Tutorial object.
        Play.Game();
        // This is stored before LoadLevel, so the level loads with that tutorial value already in
        // place.
        DataManager.SetInt(DataManager.DataKey.TutorialsPassed, tutorialsPassed);
        LevelManager.LoadLevel(levelId);
        Play.Lines("wait 3.5");
        Assert.Equal(levelId, LevelManager.Instance.CurrentLevelId);
    }

    static int Items(string key) => Core.Store.GetItemCount(key);

    static HintRenderer Hint => Object.FindObjectOfType<HintRenderer>();

    [Fact]
    public void G5_HintUsesOneAndShowsTheSolutionOncePerLevel() => Fresh.Run(() =>
    {
        // Two hints are granted so that an unchanged count after the second press shows the press
        // did nothing, and not that the hints ran out.
        PlayLevel(7);
        GameManager.Instance.AddHintPowerups(2);
        Play.Lines("press HintButton");
        Assert.Equal(1, Items("hint"));
        Assert.True(Hint.IsVisible);
        // The hint mesh has one cube per path segment, and a path of n points has n - 1 segments.
        // For example, paths of 3 and 4 points give 2 + 3 = 5 cubes' worth of vertices.
        int segments = LevelManager.Instance.CurrentLevel.paths.Sum(p => p.points.Count - 1);
        Assert.Equal(segments * Mesh.Primitive(PrimitiveType.Cube).vertexCount, Hint.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Play.Lines("press HintButton");
        Assert.Equal(1, Items("hint"));
        // Exactly one log line may start with the event. A second press that sent the event again
        // would fail here.
        Assert.Single(Play.Log.ToString().Split('\n'), l => l.StartsWith("Analytics: event UseBoostHint"));
    });

    [Fact]
    public void G5_NewLoadHidesTheHintAndAllowsAnother() => Fresh.Run(() =>
    {
        PlayLevel(7);
        GameManager.Instance.AddHintPowerups(2);
        // Restarting reloads the level. After the wait, the hint drawn for the old load must be
        // gone.
        Play.Lines("press HintButton", "press RestartButton", "wait 2.5");
        Assert.False(Hint.IsVisible);
        Play.Lines("press HintButton");
        Assert.Equal(0, Items("hint"));
        Assert.True(Hint.IsVisible);
    });

    [Fact]
    public void G6_BrickUsesOneAndExplodesTheRemovableBlocks() => Fresh.Run(() =>
    {
        PlayLevel(8);
        GameManager.Instance.AddBrickPowerups(2);
        var removable = LevelManager.Instance.GetBlocks().Single(b => b.IsRemovable);
        var effect = Object.FindObjectOfType<PathRenderer>().GetComponent<MeshRenderer>();
        // Ui.Press plus ten frames, in place of a "wait" line, catches the effect while it is
        // still running: input is locked and the path renderer wears the block effect material.
        Ui.Press("BrickButton");
        Host.RunFrames(10);
        Assert.True(GameManager.InputLocked);
        Assert.True(effect.enabled);
        Assert.Same(LevelManager.BlockEffectMaterial, effect.sharedMaterial);
        // Unity's == treats a destroyed object as null, so this shows the removable block was
        // destroyed.
        Assert.True(removable == null);
        Assert.DoesNotContain(LevelManager.Instance.GetBlocks(), b => b.IsRemovable);
        Assert.Equal(1, Items("blockBreak"));
        // Once the effect is over, the renderer goes back to the path material. A second press
        // finds no removable block left, and the count stays at 1.
        Play.Lines("wait 1", "press BrickButton");
        Assert.False(effect.enabled);
        Assert.Same(LevelManager.PathMaterial, effect.sharedMaterial);
        Assert.Equal(1, Items("blockBreak"));
    });

    [Fact]
    public void G6_BrickOnABlockedPathChecksThePathAgainAndCompletesTheLevel() => Fresh.Run(() =>
    {
        PlayLevel(8);
        GameManager.Instance.AddBrickPowerups(1);
        // Only the blocks that can't be removed are solved, so the removable block still cuts the
        // path and no crowns are given yet.
        Solve(LevelManager.Instance.GetBlocks().Where(b => !b.IsRemovable).ToArray());
        Assert.Equal(1, GameManager.Instance.MovesDone);
        Assert.Equal(0, LevelManager.Instance.GetCrownsForLevel(8));
        // Removing the block has to run the path check again by itself, which completes the level
        // with 3 crowns and unlocks level 9.
        Play.Lines("press BrickButton");
        Assert.Equal(3, LevelManager.Instance.GetCrownsForLevel(8));
        Assert.True(LevelManager.IsLevelUnlocked(9));
    });

    [Fact]
    public void G6_BrickDoesNothingOnALevelWithoutRemovableBlocks() => Fresh.Run(() =>
    {
        Play.Game();
        DataManager.SetInt(DataManager.DataKey.TutorialsPassed, 327);
        // Chapter 1 is unlocked before level 9 loads, which PlayLevel does not do. The powerup is
        // granted only after the load.
        LevelManager.UnlockChapter(1);
        LevelManager.LoadLevel(9);
        Play.Lines("wait 3.5");
        GameManager.Instance.AddBrickPowerups(1);
        int blocks = LevelManager.Instance.GetBlocks().Count;
        Play.Lines("press BrickButton");
        Assert.Equal(1, Items("blockBreak"));
        Assert.Equal(blocks, LevelManager.Instance.GetBlocks().Count);
        // The state staying Gameplay shows the press did not open the shop, even though nothing
        // was used.
        Assert.Equal(UiManager.UiState.Gameplay, UiManager.CurrentState);
    });

    [Fact]
    public void G6_BrickKeepsAShownHint() => Fresh.Run(() =>
    {
        PlayLevel(8);
        GameManager.Instance.AddBrickPowerups(1);
        GameManager.Instance.AddHintPowerups(1);
        Play.Lines("press HintButton");
        Ui.Press("BrickButton");
        Host.RunFrames(10);
        // While the brick effect runs the hint is hidden, and one second later it is shown again.
        Assert.False(Hint.IsVisible);
        Play.Lines("wait 1");
        Assert.True(Hint.IsVisible);
    });

    [Theory]
    [InlineData("HintButton")]
    [InlineData("BrickButton")]
    public void G5_G6_NoneLeftOpensTheShop(string button) => Fresh.Run(() =>
    {
        PlayLevel(8);
        Play.Lines("press " + button);
        Assert.Equal(UiManager.UiState.Shop, UiManager.CurrentState);
        Assert.Contains("Analytics: event EnterShop", Play.Log.ToString());
        // No powerups were granted, so both counts must still be 0 after the shop opens.
        Assert.Equal(0, Items("hint") + Items("blockBreak"));
    });

    [Fact]
    public void G14_HandLeadsLevelsOneToThreeAndSavesTheirBits() => Fresh.Run(() =>
    {
        Play.Game();
        while (LevelManager.Instance.CurrentLevelId < 3)
        {
            var hand = GameObject.Find("TutorialHand");
            Assert.NotNull(hand);
            // The handle to tap sits at the hand's position minus this offset. On level 1 the
            // Single match also shows that the hand points at the Solver's first move.
            var target = hand.transform.position - new Vector3(50, 50, -50);
            if (LevelManager.Instance.CurrentLevelId == 1)
                Assert.Equal(Solver.SolveLevel()[0].Peek(),
                    Object.FindObjectsOfType<AxisContainer>().Single(c => c.transform.position == target).axis);
            Play.Tap(target);
        }
        Assert.Equal(7, DataManager.GetInt(DataManager.DataKey.TutorialsPassed));
        var log = Play.Log.ToString();
        // The trailing "\n" makes each event match a whole log line, so "EndLevel1" can't be
        // matched inside a longer event name.
        foreach (var e in new[] { "EndLevel1", "Level2TutorialClick3", "EndLevel2", "Level3TutorialClick2", "EndLevel3" })
            Assert.Contains("Analytics: event " + e + "\n", log);
    });

    [Theory]
    [InlineData(6, "HintTutorial", "hint")]
    [InlineData(8, "BrickTutorial", "blockBreak")]
    public void G14_PowerupTutorialGrantsAndUsesOne(int levelId, string popup, string item) => Fresh.Run(() =>
    {
        PlayLevel(levelId, 7);
        var popupObject = GameObject.Find(popup);
        Assert.NotNull(popupObject);
        Assert.True(GameManager.InputLocked);
        // The popup shows a grant of 1 while input is locked. Pressing it uses that one at once,
        // so the count ends at 0.
        Assert.Equal("1", popupObject.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Play.Lines("press " + popup);
        Assert.False(popupObject.activeSelf);
        Assert.Equal(0, Items(item));
        Assert.True(levelId == 6 ? Hint.IsVisible : !LevelManager.Instance.GetBlocks().Any(b => b.IsRemovable));
        Solve();
        // Finishing the level adds this level's bit on top of the 7 left by the first three
        // tutorial levels.
        Assert.Equal(7 | 1 << levelId, DataManager.GetInt(DataManager.DataKey.TutorialsPassed));
    });

    [Theory]
    [InlineData(2, true)]
    [InlineData(327, false)]
    public void G14_PassedTutorialsAreNotShownAgainAndAllDoneStopsTheTutorial(int passed, bool stillActive) => Fresh.Run(() =>
    {
        Play.Game();
        // The Tutorial object is found before the value is stored, so it can still be checked
        // after it may have been turned off.
        var tutorial = Object.FindObjectOfType<Tutorial>();
        DataManager.SetInt(DataManager.DataKey.TutorialsPassed, passed);
        LevelManager.LoadLevel(1);
        Play.Lines("wait 3.5");
        Assert.Null(GameObject.Find("TutorialHand"));
        Assert.DoesNotContain("StartLevel2", Play.Log.ToString());
        Assert.Equal(stillActive, tutorial.gameObject.activeSelf);
    });
}
