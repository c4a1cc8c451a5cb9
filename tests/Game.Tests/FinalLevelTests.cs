using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class FinalLevelTests
{
    /// <summary>Starts the game on a save whose chapters and levels are all open, last played level 108 (id 107).</summary>
    static void StartOnFinalLevel()
    {
        Play.Seed(() =>
        {
            DataManager.SetString(DataManager.DataKey.UnlockedLevels, new string('1', 108), true);
            DataManager.SetInt(DataManager.DataKey.UnlockedChaptersMask, 0xFFF, true);
            DataManager.SetInt(DataManager.DataKey.LastPlayedLevel, 107, true);
        });
        Assert.Equal(107, LevelManager.Instance.CurrentLevelId);
    }

    /// <summary>Taps the first handle a tap can trigger now, n times, each once the last move has ended.</summary>
    static void Taps(int n)
    {
        for (int i = 0; i < n; i++)
        {
            var handle = Object.FindObjectsOfType<AxisContainer>().First(h => h.CanBeTriggered(h.transform));
            FakeInput.Tap(GameManager.Instance.MainCamera.WorldToScreenPoint(handle.transform.position));
            Host.RunFrames(3);
            Assert.True(Host.RunUntil(() => !handle.axis.IsMoving, 5f));
            Host.RunFrames(1);
        }
    }

    static bool OnDesignedCells(Block block)
    {
        List<IntVec3> cells = new List<IntVec3>(), valid = new List<IntVec3>();
        block.GetCellPositions(ref cells);
        block.GetValidCellPositions(ref valid);
        return cells.SequenceEqual(valid);
    }

    // The column that LastLevelManager drops above the last block; it is no level block.
    static Block[] FakeBlocks() => Object.FindObjectsOfType<Block>().Except(LevelManager.Instance.GetBlocks()).ToArray();

    [Fact]
    public void G15_FortyOneMovesSolveTurnBackPlayCutsceneAndReturnToLevelOne() => Fresh.Run(() =>
    {
        StartOnFinalLevel();
        var lm = LevelManager.Instance;
        var blocks = lm.GetBlocks();
        var overlay = lm.gameEndEffect.transform.parent.gameObject;
        bool completed = false;
        GameManager.Instance.OnLevelCompleted += () => completed = true;
        Assert.Single(FakeBlocks());
        Assert.False(OnDesignedCells(blocks[0]));

        // Forty moves leave the turned scene to the player.
        Taps(40);
        Assert.Equal(40, GameManager.Instance.MovesDone);
        Host.RunSeconds(3f);
        Assert.False(completed);
        Assert.False(GameManager.InputLocked);
        Assert.False(OnDesignedCells(blocks[0]));

        // The 41st: the blocks solve themselves, the scene turns back and the path completes.
        Taps(1);
        Assert.True(Host.RunUntil(() => completed, 30f));
        Assert.All(blocks, b => Assert.True(OnDesignedCells(b)));
        Assert.True(Pathfinder.IsPathValid(true));
        Assert.True(GameManager.InputLocked);
        Assert.Null(lm.GetBackground().transform.parent); // detached for the climb

        // The cutscene draws the path, the camera rises with its last segment up the column, fades to white
        // (GameEndEffect), loads level 1 and fades back.
        var camera = GameManager.Instance.MainCamera.transform;
        Assert.True(Host.RunUntil(() => camera.position.y > 399.9f, 60f), $"camera at {camera.position}");
        Assert.True(Host.RunUntil(() => lm.CurrentLevelId == 0, 90f));
        Assert.True(overlay.activeSelf);
        Assert.Equal(1f, lm.gameEndEffect.GetComponent<RawImage>().color.a);
        Assert.True(Host.RunUntil(() => !overlay.activeSelf && !GameManager.InputLocked, 10f));
        Assert.Empty(FakeBlocks());
        Assert.Same(GameManager.Instance.MainCamera.transform, lm.GetBackground().transform.parent);
        Assert.Equal(0, DataManager.GetInt(DataManager.DataKey.LastPlayedLevel));
        Assert.Equal(3, lm.GetCrownsForLevel(107)); // the 41 moves and the solver's, within movesForTwoCrowns 62
        Assert.DoesNotContain("out of range", Play.Log.ToString()); // no level past the last is unlocked
    });

    // Restarting the final level, or leaving it and coming back, starts the count of forty moves again
    // (20 + 21 moves do not start the finale), with one fake block and one move handler.
    [Theory]
    [InlineData(107)]
    [InlineData(106)]
    public void G15_ReloadingFinalLevelStartsTheCountAgain(int via) => Fresh.Run(() =>
    {
        StartOnFinalLevel();
        Taps(20);
        Play.Lines(via == 107 ? new[] { "press RestartButton" } : new[] { "press NavMenuButton", "press PrevLevelButton" });
        Assert.Equal(via, LevelManager.Instance.CurrentLevelId);
        Assert.Equal(via == 107 ? 1 : 0, FakeBlocks().Length);
        if (via != 107) Play.Lines("press NextLevelButton");
        Assert.Equal(107, LevelManager.Instance.CurrentLevelId);
        Assert.Single(FakeBlocks());

        Taps(21);
        Host.RunSeconds(3f);
        Assert.False(GameManager.InputLocked);
        Assert.False(OnDesignedCells(LevelManager.Instance.GetBlocks()[0]));
    });
}
