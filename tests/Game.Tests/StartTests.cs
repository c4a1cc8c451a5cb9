/*
 * Starts the game in fresh test states and checks startup. From a clean start it expects the first
 * level to be active and loaded. From a save whose last played level is 20, it expects level
 * select on panel 2, and moving back two panels to pick the first tile loads level 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void G1_StartLoadsGameplaySceneAndFirstLevel() => Fresh.Run(() =>
    {
        Play.Game();
        Assert.Equal(0, LevelManager.Instance.CurrentLevelId);
        Assert.True(SceneManager.GetSceneByName("test0").IsValid());
        Assert.Equal("test0", SceneManager.GetActiveScene().name);
        Assert.NotEmpty(Object.FindObjectsOfType<Block>());
        Assert.True(Core.Data.IsInitialized && Core.Plugins.IsInitialized);
        Assert.Null(Object.FindObjectOfType<LoadingSplash>());
        // The captured log must record the active scene changing from the loader scene to the
        // level scene.
        Assert.Contains("Tapjoy: active scene 'Loader' -> 'test0'", Play.Log.ToString());
    });

    [Fact]
    public void G1_StartOnALevelOfALockedChapterShowsLevelSelectThere() => Fresh.Run(() =>
    {
        Play.Seed(() => DataManager.SetInt(DataManager.DataKey.LastPlayedLevel, 20, true));
        Assert.Equal(UiManager.UiState.LevelSelect, UiManager.CurrentState);
        Assert.Equal(2, UiManager.Instance.levelsPanel.ActivePanel.PanelId);
        // Two left-arrow presses move from panel 2 to the first panel, whose tile 1 loads level id
        // 0.
        Play.Lines("press LeftArrowButton", "press LeftArrowButton", "press TileButton 1");
        Assert.Equal(0, LevelManager.Instance.CurrentLevelId);
    });
}
