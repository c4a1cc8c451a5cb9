/*
 * Level select, chapter unlocks, the paywall and the shop are covered here, each test inside
 * Fresh.Run. Tests that seed save values go through Play.Seed (directly or through Crowns) and
 * then press UI buttons through Play.Lines with no Play.Game call of their own. Ownership of store
 * products is set with Core.Store.MarkPurchasedForTest before Play.Game, and purchase requests are
 * checked through the "Store:" lines in Play.Log. Labels are found by the name of a child Text,
 * and animations are judged by sampling a value frame by frame and looking at its range.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;

public class LevelSelectShopTests
{
    static LevelsPanelController Levels => UiManager.Instance.levelsPanel;

    /// <summary>
    /// Seeds only the crown total through Play.Seed.
    /// </summary>
    static void Crowns(int amount) => Play.Seed(() => DataManager.SetInt(DataManager.DataKey.CrownsAmount, amount, true));

    /// <summary>
    /// Searches inactive children too; First throws if no Text child carries that name.
    /// </summary>
    static string Label(Component root, string name) => root.GetComponentsInChildren<Text>(true).First(t => t.name == name).text;

    /// <summary>The smallest and largest value of a reading over 1.8 s: one lock-wiggle loop, one tile-border pulse.</summary>
    static (float min, float max) Sample(Func<float> read)
    {
        // The extremes start at the opposite float limits, so the first reading sets both.
        float min = float.MaxValue, max = float.MinValue;
        for (int i = 0; i < 110; i++)
        {
            Host.Frame();
            min = Mathf.Min(min, read());
            max = Mathf.Max(max, read());
        }
        return (min, max);
    }

    /// <summary>How far the lock body is tilted, in degrees either way.</summary>
    static float LockAngle(UnlockPanelController panel) => Tilt(panel.transform.Find("LockParent/UnlockButton/LockBody"));

    /// <summary>
    /// localEulerAngles.z runs from 0 to 360; folding with 360 - z maps a tilt of -5° (355) and +5°
    /// (5) both to 5.
    /// </summary>
    static float Tilt(Transform body) => Mathf.Min(body.localEulerAngles.z, 360f - body.localEulerAngles.z);

    /// <summary>
    /// The seed unlocks levels 0 to 10 (eleven '1' characters out of 108, one per level) and gives
    /// levels 0 to 9 three crowns each, 30 in total. It also unlocks chapters 0 and 1 (mask 3) and
    /// sets level 10 as last played, so the menu opens on page 1.
    /// </summary>
    [Fact]
    public void G7_LevelSelectShowsCurrentChapterAndTileStartsLevel() => Fresh.Run(() =>
    {
        Play.Seed(() =>
        {
            DataManager.SetString(DataManager.DataKey.UnlockedLevels, new string('1', 11).PadRight(108, '0'), true);
            DataManager.SetString(DataManager.DataKey.CrownsCompleted, "3333333333".PadRight(108, '0'), true);
            DataManager.SetInt(DataManager.DataKey.CrownsAmount, 30, true);
            DataManager.SetInt(DataManager.DataKey.UnlockedChaptersMask, 3, true);
            DataManager.SetInt(DataManager.DataKey.LastPlayedLevel, 10, true);
        });
        // The path renderer is looked up while still in gameplay, before the menu opens.
        var pathMesh = GameObject.Find("PathRenderer").GetComponent<MeshFilter>();
        Play.Lines("press MenuButton");

        Assert.Equal(UiManager.UiState.LevelSelect, UiManager.CurrentState);
        Assert.Equal(1, Levels.ActivePanel.PanelId);
        Assert.Equal("30", Label(Levels, "CrownsText"));
        var tiles = Levels.ActivePanel.GetComponentsInChildren<LevelTile>();
        // A chapter page holds 9 tiles; tiles[0] is level 9, shown as "10".
        Assert.Equal(9, tiles.Length);
        // Level 10: three crowns, small number, glowing path thumbnail; level 11 (current, no crowns): big number and the pulse.
        Assert.Equal("10", Label(tiles[0], "SmallNumber"));
        Assert.True(tiles[0].transform.Find("Crowns/ThreeCrowns").gameObject.activeInHierarchy);
        Assert.True(tiles[0].GetComponentInChildren<RawImage>().texture is RenderTexture);
        Assert.True(pathMesh.sharedMesh.vertexCount > 0);
        Assert.Equal("11", Label(tiles[1], "BigNumber"));
        Assert.Null(tiles[1].GetComponentInChildren<CrownsPanel>());
        var pulse = Sample(() => tiles[1].transform.Find("Border").localScale.x);
        Assert.True(pulse.min < 0.8f && pulse.max > 0.9f, $"pulse {pulse}");
        // Only the current level's tile has its border active.
        Assert.Equal(1, tiles.Count(t => t.transform.Find("Border").gameObject.activeSelf));

        // TileButton is 1-based: tile 3 is level 11, which is locked, so nothing happens; tile 1
        // starts level 9.
        Play.Lines("press TileButton 3");
        Assert.Equal(UiManager.UiState.LevelSelect, UiManager.CurrentState);
        Play.Lines("press TileButton 1");
        Assert.Equal(UiManager.UiState.Gameplay, UiManager.CurrentState);
        Assert.Equal(9, LevelManager.Instance.CurrentLevelId);
    });

    [Fact]
    public void G7_ArrowsDotsAndSwipesPageChapters() => Fresh.Run(() =>
    {
        Play.Game();
        // Runs one script line and returns the page that is showing afterwards.
        int Page(string line)
        {
            Play.Lines(line);
            return Levels.ActivePanel.PanelId;
        }

        Play.Lines("press MenuButton");
        Assert.False(Levels.transform.Find("LeftArrowButton").gameObject.activeSelf);
        // A left-to-right drag on page 0 has no earlier page to reach, and the left arrow is
        // hidden there.
        Assert.Equal(0, Page("drag 200 960 800 960 0.1"));
        Assert.Equal(1, Page("press RightArrowButton"));
        // A right-to-left drag pages forward, the opposite of the finger's direction of travel.
        Assert.Equal(2, Page("drag 800 960 200 960 0.1"));
        Assert.Equal(1, Page("drag 200 960 800 960 0.1"));
        Assert.Equal(0, Page("press LeftArrowButton"));
        // Dots are 1-based, so Dot 4 opens page 3. That chapter is locked, so its unlock panel
        // shows in place of the tiles.
        Assert.Equal(3, Page("press Dot 4"));
        Assert.True(Levels.ActivePanel.unlockPanel.gameObject.activeSelf);
        Assert.False(Levels.ActivePanel.transform.Find("Tiles").gameObject.activeSelf);
    });

    [Theory]
    [InlineData("AcceptRewardButton", 2, 1)]
    [InlineData("AdRewardButton", 4, 2)]
    public void G8_UnlockChapterWithCrownsRewardsAndStartsItsFirstLevel(string button, int bricks, int hints) => Fresh.Run(() =>
    {
        // 15 crowns is exactly chapter 1's cost, enough to unlock it.
        Crowns(15);
        Play.Lines("press MenuButton", "press RightArrowButton");
        var unlock = Levels.ActivePanel.unlockPanel;
        Assert.Equal("15/15", Label(unlock, "UnlockCrownsText"));
        Assert.True(unlock.TutorialVisible);
        Assert.True(Sample(() => LockAngle(unlock)).max > 1f);

        var unlockButton = unlock.GetComponentInChildren<Button>();
        // The first press starts the unlock animation. The second, ten frames later, still counts
        // as a press (true) but adds no extra reward.
        Ui.PressButton(unlockButton);
        Host.RunFrames(10);
        Assert.True(Ui.PressButton(unlockButton)); // a second tap while the unlock animation runs grants nothing more
        Play.Lines("wait 3");
        Assert.True(LevelManager.IsChapterUnlocked(1));
        Assert.True(LevelManager.IsLevelUnlocked(9));
        Assert.True(Levels.RewardPopupVisible);
        // The unlock itself grants 2 bricks and 1 hint, yet the brick label still reads "0" until
        // a reward-popup button is pressed.
        Assert.Equal((2, 1), (GameManager.BrickPowerupsAmount, GameManager.HintPowerupsAmount));
        Assert.Equal("0", Label(UiManager.Instance.persistentPanel, "BrickAmount"));

        Play.Lines("press " + button);
        // Accept keeps 2 and 1; the ad button doubles them to 4 and 2, and only that path logs a
        // rewarded video.
        Assert.Equal((bricks, hints), (GameManager.BrickPowerupsAmount, GameManager.HintPowerupsAmount));
        Assert.Equal(bricks.ToString(), Label(UiManager.Instance.persistentPanel, "BrickAmount"));
        Assert.Equal(hints.ToString(), Label(UiManager.Instance.persistentPanel, "HintAmount"));
        Assert.False(Levels.RewardPopupVisible);
        Assert.Equal(UiManager.UiState.Gameplay, UiManager.CurrentState);
        Assert.Equal(9, LevelManager.Instance.CurrentLevelId);
        Assert.Equal(button == "AdRewardButton", Play.Log.ToString().Contains("Adverts: rewarded video 'default' shown"));
    });

    // Cost per chapter is LevelManager.crownsPerChapter (15 for chapter 2, 60 for chapter 5); equal counts unlock.
    [Theory]
    [InlineData(1, 14, false)]
    [InlineData(1, 15, true)]
    [InlineData(4, 59, false)]
    [InlineData(4, 60, true)]
    public void G8_ChapterUnlockNeedsItsCrownCost(int chapter, int crowns, bool unlocks) => Fresh.Run(() =>
    {
        Crowns(crowns);
        // Dots are 1-based, hence chapter + 1.
        Play.Lines("press MenuButton", "press Dot " + (chapter + 1));
        var unlock = Levels.ActivePanel.unlockPanel;
        // Expected label: for chapter 4 with 59 crowns it reads "59/60", and the lock neither
        // wiggles nor accepts presses.
        Assert.Equal($"{crowns}/{LevelManager.Instance.CrownsRequiredForChapter(chapter)}", Label(unlock, "UnlockCrownsText"));
        Assert.Equal(unlocks, Sample(() => LockAngle(unlock)).max > 1f);
        Assert.Equal(unlocks, unlock.GetComponentInChildren<Button>().enabled);
        Assert.Equal(unlocks && chapter == 1, unlock.TutorialVisible);

        // Called directly so that an unaffordable chapter is tried even though its button is
        // disabled. The first level unlocked is chapter × 9, and the 2 bricks come from the unlock
        // reward alone.
        Levels.UnlockPanelClicked();
        Assert.Equal(unlocks, LevelManager.IsChapterUnlocked(chapter));
        Assert.Equal(unlocks, LevelManager.IsLevelUnlocked(chapter * 9));
        Assert.Equal(unlocks ? 2 : 0, GameManager.BrickPowerupsAmount);
        Assert.False(LevelManager.IsChapterUnlocked(chapter + 1));
    });

    [Fact]
    public void G9_PaidChapterDotOpensPaywallAndBillingStaysUnpaid() => Fresh.Run(() =>
    {
        // 300 crowns covers any crown cost, so only the paywall can block; Dot 8 stops at page 5
        // instead of page 7.
        Crowns(300);
        Play.Lines("press MenuButton", "press Dot 8");
        var grid = Levels.ActivePanel;
        Assert.Equal(5, grid.PanelId);
        Assert.True(grid.payWallPanel.gameObject.activeInHierarchy);
        Assert.False(grid.unlockPanel.gameObject.activeSelf);
        Assert.False(Levels.transform.Find("RightArrowButton").gameObject.activeSelf);
        Assert.True(Sample(() => Tilt(grid.payWallPanel.transform.Find("PayWallLock/PayWallLockBody"))).max > 1f); // the lock shakes
        // A right-to-left drag that would page forward stays on page 5.
        Play.Lines("drag 800 960 200 960 0.1");
        Assert.Equal(5, Levels.ActivePanel.PanelId);

        // The store answers unpaid, so nothing unlocks and the paywall remains.
        Play.Lines("press PayWallButton");
        Assert.Contains("Store: purchase of 'fullGame' requested; billing stand-in answers unpaid", Play.Log.ToString());
        Assert.False(LevelManager.PaidChaptersUnlocked);
        Assert.False(DataManager.GetBool(DataManager.DataKey.PaidLevelsUnlocked));
        Assert.False(LevelManager.IsChapterUnlocked(5));
        Assert.True(Levels.ActivePanel.payWallPanel.gameObject.activeInHierarchy);
    });

    // Chapters past the fifth are behind the paywall unless `fullGame` or `deluxePack` is owned; `hintPack` opens none.
    [Theory]
    [InlineData(null, 5, true)]
    [InlineData("hintPack", 5, true)]
    [InlineData("fullGame", 7, false)]
    [InlineData("deluxePack", 7, false)]
    public void G9_PaywallOnlyWithoutChapterPurchase(string owned, int page, bool paywall) => Fresh.Run(() =>
    {
        // The product is marked owned before Play.Game, so the game starts with it.
        if (owned != null) Core.Store.MarkPurchasedForTest(owned);
        Play.Game();
        // With a chapter purchase, Dot 8 reaches page 7 and shows its unlock panel; without one,
        // it stops at the paywall on page 5.
        Play.Lines("press MenuButton", "press Dot 8");
        Assert.Equal(page, Levels.ActivePanel.PanelId);
        Assert.Equal(paywall, Levels.ActivePanel.payWallPanel.gameObject.activeInHierarchy);
        Assert.Equal(!paywall, Levels.ActivePanel.unlockPanel.gameObject.activeSelf);
    });

    [Fact]
    public void G10_ShopPacksUnpaidVideoRewardsAlternateWithinDailyLimit() => Fresh.Run(() =>
    {
        Play.Game();
        // Each pack button logs one purchase request, and all of them answer unpaid.
        Play.Lines("press MenuButton", "press ShopButton", "press DeluxePackButton", "press FullGameButton", "press HintPackButton");
        Assert.Equal(UiManager.UiState.Shop, UiManager.CurrentState);
        foreach (var key in new[] { "deluxePack", "fullGame", "hintPack" })
            Assert.Contains($"Store: purchase of '{key}' requested; billing stand-in answers unpaid", Play.Log.ToString());
        Assert.False(LevelManager.PaidChaptersUnlocked);
        Assert.Equal((0, 0), (GameManager.BrickPowerupsAmount, GameManager.HintPowerupsAmount));

        var persistent = UiManager.Instance.persistentPanel;
        var flying = GameObject.Find("ShopPanel").transform.Find("AnimatedReward");
        // Rewarded videos alternate brick, hint, brick. Each time, the flying reward ends on the
        // matching persistent button and that label updates.
        Play.Lines("press AdButton");
        Assert.Equal((1, 0), (GameManager.BrickPowerupsAmount, GameManager.HintPowerupsAmount));
        Assert.Equal(persistent.BrickButtonPosition, flying.position);
        Assert.Equal("1", Label(persistent, "BrickAmount"));
        Play.Lines("press AdButton");
        Assert.Equal((1, 1), (GameManager.BrickPowerupsAmount, GameManager.HintPowerupsAmount));
        Assert.Equal(persistent.HintButtonPosition, flying.position);
        Assert.Equal("1", Label(persistent, "HintAmount"));
        Play.Lines("press AdButton");
        Assert.Equal((2, 1), (GameManager.BrickPowerupsAmount, GameManager.HintPowerupsAmount));
        // After three videos the ad button is gone, so a fourth press leaves the day's count at 3.
        Assert.Null(GameObject.Find("AdButton"));
        Play.Lines("press AdButton");
        Assert.Equal(3, AdsManager.VideosSeenToday);

        Play.Lines("press ShopCloseButton");
        Assert.Equal(UiManager.UiState.LevelSelect, UiManager.CurrentState);
    });

    // An owned pack's button sells its consumable version; owned chapters leave both chapter packs closed.
    [Theory]
    [InlineData("hintPack", "HintPackButton", "hintPack_consumable")]
    [InlineData("fullGame", "FullGameButton", null)]
    [InlineData("fullGame", "DeluxePackButton", null)]
    public void G10_OwnedPacksAskForTheirConsumableOrNothing(string owned, string button, string asked) => Fresh.Run(() =>
    {
        Core.Store.MarkPurchasedForTest(owned);
        Play.Game();
        Play.Lines("press MenuButton", "press ShopButton", "press " + button);
        // Only "Store:" lines count. TrimEnd strips any '\r' left after splitting on '\n', and an
        // owned chapter pack must produce no request at all.
        var lines = Play.Log.ToString().Split('\n').Select(l => l.TrimEnd()).Where(l => l.StartsWith("Store:"));
        Assert.Equal(asked == null ? new string[0] : new[] { $"Store: purchase of '{asked}' requested; billing stand-in answers unpaid" }, lines);
    });
}
