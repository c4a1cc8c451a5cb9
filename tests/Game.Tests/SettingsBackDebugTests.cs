using System;
using System.IO;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;
using State = UiManager.UiState;

public class SettingsBackDebugTests
{
    static LevelsPanelController Levels => UiManager.Instance.levelsPanel;

    /// <summary>
    /// Looks up a child of the Canvas by its path and reads its Image alpha. These tests treat 0.5
    /// as the dimmed look (muted or signed out) and 1 as the normal look.
    /// </summary>
    static float Alpha(string path) => GameObject.Find("Canvas").transform.Find(path).GetComponent<Image>().color.a;

    /// <summary>
    /// Reads the save from the folder Play set up. It works only after Play.Game or Play.Seed has
    /// run.
    /// </summary>
    static string Saved => File.ReadAllText(Path.Combine(Play.DataPath, "save.json"));

    /// <summary>A save on level 11 (the 2nd level of chapter 2), chapters 1-2 open, then the game started on it.</summary>
    static void OnLevel11(bool rated = false) => Play.Seed(() =>
    {
        // The string has '1' at indexes 0 to 10 and '0' after them, up to 108 characters.
        DataManager.SetString(DataManager.DataKey.UnlockedLevels, new string('1', 11).PadRight(108, '0'), true);
        DataManager.SetInt(DataManager.DataKey.UnlockedChaptersMask, 3, true);
        DataManager.SetInt(DataManager.DataKey.LastPlayedLevel, 10, true);
        DataManager.SetBool(DataManager.DataKey.HasUserRatedApp, rated, true);
    });

    [Fact]
    public void G11_MuteFromNavMenuAndSettingsIsSavedForTheNextRun()
    {
        // The folder is made outside both Fresh.Run calls, so the second run starts on the save
        // the first run wrote.
        var path = Directory.CreateTempSubdirectory("game-test").FullName;
        Fresh.Run(() =>
        {
            Play.Game(path);
            Play.Lines("press NavMenuButton", "press MuteButton");
            Assert.True(GameManager.IsGameMuted);
            Assert.Equal(0.5f, Alpha("GameplayPanel/NavMenu/MuteButton/Icon"));
            Assert.Contains("\"CoreAudioMuted\": true", Saved);

            // Each mute icon shows the current state when its panel is shown.
            Play.Lines("press NavMenuButton", "press MenuButton", "press SettingsButton");
            Assert.Equal(0.5f, Alpha("LevelsPanel/SettingsPanel/SettingsMuteButton"));
            // Unmuting from settings and going back must also update the nav menu icon, so both
            // icons stay in step with the one mute state.
            Play.Lines("press SettingsMuteButton", "press MenuButton");
            Assert.False(GameManager.IsGameMuted);
            Assert.Equal(1f, Alpha("GameplayPanel/NavMenu/MuteButton/Icon"));
            Assert.Contains("\"CoreAudioMuted\": false", Saved);
            Play.Lines("press MenuButton", "press SettingsButton", "press SettingsMuteButton");
            Assert.True(GameManager.IsGameMuted);
            Assert.Equal(0.5f, Alpha("LevelsPanel/SettingsPanel/SettingsMuteButton"));
            Assert.Contains("\"CoreAudioMuted\": true", Saved);
        });
        Fresh.Run(() =>
        {
            // Nothing is pressed in this run. Both icons must come up dimmed from the saved value
            // alone.
            Play.Game(path);
            Assert.True(GameManager.IsGameMuted);
            Assert.Equal(0.5f, Alpha("GameplayPanel/NavMenu/MuteButton/Icon"));
            Assert.Equal(0.5f, Alpha("LevelsPanel/SettingsPanel/SettingsMuteButton"));
        });
    }

    [Fact]
    public void G11_SignInIsRefusedAndTheButtonShowsSignedOut() => Fresh.Run(() =>
    {
        Play.Game();
        Play.Lines("press MenuButton", "press SettingsButton", "press GpgsButton");
        Assert.Equal(1, Play.Count("GameServices: log-in requested; failed"));
        Assert.False(Core.Plugins.GameServices.IsLoggedIn());
        Assert.Equal(0.5f, Alpha("LevelsPanel/SettingsPanel/GpgsButton"));
        // The refusal ends the attempt, so the button asks again.
        Play.Lines("press GpgsButton");
        // The count goes from 1 to 2, which shows that the first refusal left no attempt open that
        // could block a new request.
        Assert.Equal(2, Play.Count("GameServices: log-in requested; failed"));
    });

    [Theory]
    [InlineData("1", true)]
    [InlineData(null, false)]
    public void G11_ConsentButtonOnlyInTheEu(string isUe, bool shown)
    {
        // The variable is set before Fresh.Run starts the game. The finally block clears it so
        // that later tests don't inherit it.
        Environment.SetEnvironmentVariable("GAME_IS_UE", isUe);
        try
        {
            Fresh.Run(() =>
            {
                Play.Game();
                Play.Lines("press MenuButton", "press SettingsButton", "press GdprButton");
                Assert.Equal(shown, Levels.transform.Find("SettingsPanel/GdprButton").gameObject.activeSelf);
                // When the button is inactive the press shows no form, so the expected count is 0.
                Assert.Equal(shown ? 1 : 0, Play.Count("Consent: consent form shown"));
            });
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_IS_UE", null);
        }
    }

    [Fact]
    public void G12_BackFromGameplayOpensQuitPopupCancelReturnsQuitEnds() => Fresh.Run(() =>
    {
        Play.Game();
        Play.Lines("back");
        Assert.Equal(State.QuitPopup, UiManager.CurrentState);
        Play.Lines("press QuitCancelButton");
        Assert.Equal(State.Gameplay, UiManager.CurrentState);
        Play.Lines("back");
        Assert.Equal(State.QuitPopup, UiManager.CurrentState);
        // Quitting is only requested through Host, so the test can check it without the process
        // ending.
        Assert.False(Host.QuitRequested);
        Play.Lines("press QuitButton");
        Assert.True(Host.QuitRequested);
    });

    [Theory]
    [InlineData("press MenuButton", State.Gameplay)]
    [InlineData("press MenuButton|press ShopButton", State.LevelSelect)]
    [InlineData("press HintButton", State.Gameplay)]
    [InlineData("back", State.Gameplay)]
    public void G12_BackLeavesEachScreenOnce(string lines, State after) => Fresh.Run(() =>
    {
        // Level 8: the hint button shows; with no hints it opens the shop from gameplay.
        Play.Seed(() => DataManager.SetInt(DataManager.DataKey.LastPlayedLevel, 7, true));
        // A '|' in a case splits it into several input lines, for example the menu first and then
        // the shop.
        Play.Lines(lines.Split('|'));
        Assert.NotEqual(State.Gameplay, UiManager.CurrentState);
        Play.Lines("back");
        // One back leaves only the top screen: from the shop it goes to level select and not to
        // gameplay, and from the quit popup it returns to gameplay.
        Assert.Equal(after, UiManager.CurrentState);
    });

    [Fact]
    public void G12_BackWaitsWhileChapterUnlockTutorialShows() => Fresh.Run(() =>
    {
        // Skipping level 9 with 12 crowns reaches 15, so chapter 2 opens in level select with its unlock tutorial.
        Play.Seed(() =>
        {
            DataManager.SetInt(DataManager.DataKey.LastPlayedLevel, 8, true);
            DataManager.SetInt(DataManager.DataKey.CrownsAmount, 12, true);
        });
        Play.Lines("press SkipLevelButton");
        // The back key must not close level select while the unlock tutorial is on screen.
        Assert.True(Levels.ActivePanel.unlockPanel.TutorialVisible);
        Play.Lines("back");
        Assert.Equal(State.LevelSelect, UiManager.CurrentState);
    });

    [Fact]
    public void G12_BackClosesRateMePopupFirst() => Fresh.Run(() =>
    {
        OnLevel11();
        Play.Solve();
        Assert.True(UiManager.Instance.gameplayPanel.RateMePopupVisible);
        Play.Lines("back");
        Assert.False(UiManager.Instance.gameplayPanel.RateMePopupVisible);
        Assert.Equal(State.Gameplay, UiManager.CurrentState);
        // Closing the popup with back still moves on to the next level, but it does not record a
        // rating.
        Assert.Equal(11, LevelManager.Instance.CurrentLevelId);
        Assert.False(DataManager.GetBool(DataManager.DataKey.HasUserRatedApp));
    });

    [Theory]
    [InlineData("RateMeAcceptButton", true)]
    [InlineData("RateMeCancelButton", false)]
    public void G13_RateMeAcceptOrCancelThenNextLevel(string button, bool rated) => Fresh.Run(() =>
    {
        OnLevel11();
        Play.Solve();
        Assert.True(UiManager.Instance.gameplayPanel.RateMePopupVisible);
        // While the popup is up, the solved level (id 10) stays loaded. Either button then moves
        // on to id 11.
        Assert.Equal(10, LevelManager.Instance.CurrentLevelId);
        Play.Lines("press " + button);
        Assert.False(UiManager.Instance.gameplayPanel.RateMePopupVisible);
        Assert.Equal(11, LevelManager.Instance.CurrentLevelId);
        Assert.Equal(rated, DataManager.GetBool(DataManager.DataKey.HasUserRatedApp));
        // Only accepting writes the rated flag into the save and opens the rate page.
        Assert.Equal(rated, Saved.Contains("\"HasUserRatedApp\":1"));
        Assert.Equal(rated ? 1 : 0, Play.Count("Rating: rate page opened"));
    });

    [Fact]
    public void G13_RatedPlayerIsNotAskedAgain() => Fresh.Run(() =>
    {
        OnLevel11(rated: true);
        Play.Solve();
        Assert.False(UiManager.Instance.gameplayPanel.RateMePopupVisible);
        // No popup is shown, so the next level has to load on its own within this time.
        Host.RunSeconds(3f);
        Assert.Equal(11, LevelManager.Instance.CurrentLevelId);
    });

    [Fact]
    public void G19_SkipLevelGivesThreeCrownsAndSwapsAtOnce() => Fresh.Run(() =>
    {
        Play.Game();
        // No time is run after the press: the level swap, the crowns and the unlocked input are
        // all checked on the same frame.
        Assert.True(Ui.Press("SkipLevelButton"));
        Assert.Equal(1, LevelManager.Instance.CurrentLevelId);
        Assert.Equal(3, LevelManager.Instance.GetCrownsForLevel(0));
        Assert.Equal(3, GameManager.CrownsAmount);
        Assert.True(LevelManager.IsLevelUnlocked(1));
        Assert.False(GameManager.InputLocked);
        // The block count matching the new level's data shows the old level's blocks were removed.
        Assert.Equal(LevelManager.Instance.CurrentLevel.blocks.Count, LevelManager.Instance.GetBlocks().Count);
    });

    [Theory]
    [InlineData(8, 8, State.LevelSelect)]
    [InlineData(107, 107, State.Gameplay)]
    public void G19_SkipLevelIntoLockedChapterOpensItAndLastLevelRefuses(int from, int to, State state) => Fresh.Run(() =>
    {
        Play.Seed(() =>
        {
            DataManager.SetInt(DataManager.DataKey.UnlockedChaptersMask, from == 107 ? 4095 : 1, true);
            DataManager.SetInt(DataManager.DataKey.LastPlayedLevel, from, true);
        });
        Assert.True(Ui.Press("SkipLevelButton"));
        Host.RunSeconds(1.5f);
        Assert.Equal(to, LevelManager.Instance.CurrentLevelId);
        Assert.Equal(state, UiManager.CurrentState);
        // From level 8 the 3 crowns are given even though the level stays the same and level
        // select opens on panel 1. From 107 the skip is refused and nothing is given.
        Assert.Equal(from == 107 ? 0 : 3, GameManager.CrownsAmount);
        if (from == 8) Assert.Equal(1, Levels.ActivePanel.PanelId);
    });

    [Fact]
    public void G19_DebugAdFollowsLevelEndPolicyAndDebugVideoPlays() => Fresh.Run(() =>
    {
        Play.Seed(() => DataManager.SetInt(DataManager.DataKey.SessionNumber, 1, true));
        // With session number 1 in the save, the first three presses show no interstitial and the
        // fourth shows one.
        for (int i = 0; i < 3; i++) Play.Lines("press DebugAdButton");
        Assert.Equal(0, Play.Count("Adverts: interstitial"));
        Play.Lines("press DebugAdButton");
        Assert.Equal(1, Play.Count("Adverts: interstitial 'default' shown"));
        Play.Lines("press DebugVideoButton");
        Assert.Contains("== AD Video available: True", Play.Log.ToString());
        Assert.Equal(1, Play.Count("Adverts: rewarded video 'default' shown"));
    });
}
