/*
 * Drives the game through scripted input and seeded save files, then checks the analytics,
 * interstitial and reward-video behaviour in the captured log and stored data. StartWith writes a
 * save and an optional remote config to a fresh temporary folder before starting the game. Event
 * and Count then read the log that the run produced. Event returns the first matching line's
 * index, so the tests check which events exist and, where two indexes are compared, their order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class TrackingAdsTests
{
    /// <summary>
    /// Each exact occurrence of this log line counts as one interstitial shown.
    /// </summary>
    const string Interstitial = "Adverts: interstitial 'default' shown";

    /// <summary>Starts the game on a save holding these data ints and strings, with this remote config and item bought.</summary>
    static void StartWith(string ints = "", string strings = "", string config = null, string bought = null)
    {
        var dir = Directory.CreateTempSubdirectory("game-test").FullName;
        File.WriteAllText(Path.Combine(dir, "save.json"), "{\"DataContainer\":{\"stringDict\":{" + strings + "},\"intDict\":{" + ints + "}}}");
        if (config != null) File.WriteAllText(Path.Combine(dir, "remoteconfig.json"), config);
        if (bought != null) Core.Store.MarkPurchasedForTest(bought);
        Play.Game(dir);
    }

    /// <summary>Index of the analytics line that matches <paramref name="line"/>, '#' standing for a number.</summary>
    static int Event(string line)
    {
        var lines = Play.Log.ToString().Split('\n');
        // Regex.Escape turns '#' into "\#", and the replace makes that \d+. For example,
        // "SessionTime=#" matches "SessionTime=42". The pattern is anchored to the whole line.
        var pattern = new Regex("^Analytics: event " + Regex.Escape(line).Replace("\\#", "\\d+") + "$");
        int i = Array.FindIndex(lines, l => pattern.IsMatch(l));
        // A missing line fails the test with the full log in the message.
        Assert.True(i >= 0, "no line 'Analytics: event " + line + "' in\n" + Play.Log);
        return i;
    }

    /// <summary>
    /// Counts whole lines equal to the text, with no pattern matching.
    /// </summary>
    static int Count(string line) => Play.Log.ToString().Split('\n').Count(l => l == line);

    /// <summary>Solves levels 1 to 3 by tapping where the tutorial hand points.</summary>
    static void PlayFirstThreeLevels()
    {
        while (LevelManager.Instance.CurrentLevelId < 3)
        {
            // Converts the tutorial hand's world position, shifted by a fixed offset, into screen
            // pixels for the tap.
            var p = GameManager.Instance.MainCamera.WorldToScreenPoint(GameObject.Find("TutorialHand").transform.position - new Vector3(50, 50, -50));
            // Invariant formatting with no decimals keeps the tap command culture-independent, for
            // example "tap 412 230".
            Play.Lines(FormattableString.Invariant($"tap {p.x:0} {p.y:0}"));
        }
    }

    [Fact]
    public void G17_SessionLevelShopBoostAndVideoEventsReachAnalytics() => Fresh.Run(() =>
    {
        Play.Game();
        var p = GameManager.Instance.MainCamera.WorldToScreenPoint(GameObject.Find("TutorialHand").transform.position - new Vector3(50, 50, -50));
        Play.Lines(FormattableString.Invariant($"tap {p.x:0} {p.y:0}"));
        LevelManager.LoadLevel(7);
        Play.Lines("wait 3.5", "press HintButton", "press AdButton", "press AdButton", "press ShopCloseButton", "press HintButton");
        Event("SessionStart {BoostCountHint=0, BoostCountBrick=0, TotalSolvedLevels=0, IsPayingUser=False}");
        // Level id 0 is reported as LastPlayedLevel=1. Likewise, LoadLevel(7) later shows up as
        // LastPlayedLevel=8 in UseBoostHint.
        Event("LevelStart {LastPlayedLevel=1, IsLevelRepeated=False, LevelRepeatCount=0, BoostCountHint=0, BoostCountBrick=0, IsPayingUser=False, SessionTime=#}");
        Event("LevelEnd {LastPlayedLevel=1, IsLevelRepeated=False, LevelRepeatCount=0, BoostCountHint=0, BoostCountBrick=0, IsPayingUser=False, SessionTime=#, LevelSolutionTime=#, LevelSolutionSteps=1, LevelSolutionCrowns=3}");
        Event("EnterShop {SessionTime=#, TotalSolvedLevels=1, IsPayingUser=False}");
        // Each AdButton press in the shop raises TotalVideoRewardsClicked by one, so the two
        // presses give 1 and then 2.
        Event("ClickRewardVideo {TotalVideoRewardsClicked=1, IsPayingUser=False}");
        Event("ClickRewardVideo {TotalVideoRewardsClicked=2, IsPayingUser=False}");
        Event("UseBoostHint {LastPlayedLevel=8, IsLevelRepeated=False, LevelRepeatCount=0, BoostCountHint=1, BoostCountBrick=1, IsPayingUser=False, TimeSpentOnLevel=#, CurrentMovesOnLevel=0}");
    });

    [Fact]
    public void G17_ReplayedLevelReportsItsRepeatCount() => Fresh.Run(() =>
    {
        Play.Game();
        var p = GameManager.Instance.MainCamera.WorldToScreenPoint(GameObject.Find("TutorialHand").transform.position - new Vector3(50, 50, -50));
        var tap = FormattableString.Invariant($"tap {p.x:0} {p.y:0}");
        Play.Lines(tap);
        // Reloading the already solved level 0 makes its end report IsLevelRepeated=True with a
        // repeat count of 1, and stores two attempts.
        LevelManager.LoadLevel(0);
        Play.Lines("wait 3.5", tap);
        Event("LevelEnd {LastPlayedLevel=1, IsLevelRepeated=True, LevelRepeatCount=1, BoostCountHint=0, BoostCountBrick=0, IsPayingUser=False, SessionTime=#, LevelSolutionTime=#, LevelSolutionSteps=1, LevelSolutionCrowns=3}");
        Assert.Equal(2, DataManager.GetAttemptsCount(0));
    });

    [Fact]
    public void G17_NextStartReportsTheLastSessionsEndInAnyCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // The stored timestamps use invariant formatting. Running under de-DE checks that they are
        // still read correctly. The culture is restored in finally so later tests are unaffected.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Fresh.Run(() =>
            {
                StartWith("\"SessionNumber\":1,\"TotalTimeOfPreviousSessions\":10,\"LastPlayedLevel\":4",
                    "\"SessionStartTimestamp\":\"12/13/2026 10:00:00\",\"SessionEndTimestamp\":\"12/13/2026 10:01:30\"", bought: "fullGame");
                // The timestamps are 90 seconds apart, giving SessionTime=90. The previous total
                // of 10 then becomes 100, SessionNumber goes from 1 to 2, and stored level 4 is
                // reported as 5.
                int end = Event("SessionEnd {SessionTime=90, LastPlayedLevel=5, BoostCountHint=0, BoostCountBrick=0, IsPayingUser=True}");
                // The previous session's end must be logged before the new session's start.
                Assert.True(end < Event("SessionStart {BoostCountHint=0, BoostCountBrick=0, TotalSolvedLevels=0, IsPayingUser=True}"));
                Assert.Equal(100, DataManager.GetInt(DataManager.DataKey.TotalTimeOfPreviousSessions));
                Assert.Equal(2, GameManager.SessionNumber);
            });
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void G18_StartAndLevelEndInterstitialsFollowRemoteConfig() => Fresh.Run(() =>
    {
        StartWith("\"SessionNumber\":1", config: "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":1}");
        Assert.Equal(1, Count(Interstitial));
        PlayFirstThreeLevels();
        var lines = Play.Log.ToString().Split('\n');
        Assert.Equal(2, Count(Interstitial));
        // With the interval set to 1, the only level-end interstitial across three levels comes
        // directly after the EndLevel2 event.
        Assert.Equal(Interstitial, lines[Array.IndexOf(lines, "Analytics: event EndLevel2") + 1]);
    });

    /// <summary>
    /// Columns are sessions before this one, remote config, purchased item, interstitials expected
    /// at start, and extra interstitials over four level-end calls. Zero previous sessions block
    /// ads unless INTERSTITIAL_FREE_SESSIONS is 0, and either purchase blocks them all.
    /// </summary>
    [Theory]
    [InlineData(1, "{}", null, 0, 1)]
    [InlineData(1, "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":0}", null, 1, 4)]
    [InlineData(1, "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_ON\":\"FALSE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":0}", null, 1, 0)]
    [InlineData(0, "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":0}", null, 0, 0)]
    [InlineData(0, "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":0,\"INTERSTITIAL_FREE_SESSIONS\":0}", null, 1, 4)]
    [InlineData(1, "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":0}", "deluxePack", 0, 0)]
    [InlineData(1, "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":0}", "hintPack", 0, 0)]
    public void G18_InterstitialsOnStartAndOverFourLevelEnds(int sessionsBefore, string config, string bought, int atStart, int atLevelEnds) => Fresh.Run(() =>
    {
        StartWith("\"SessionNumber\":" + sessionsBefore, config: config, bought: bought);
        Assert.Equal(atStart, Count(Interstitial));
        // Calls the level-end hook directly instead of playing levels.
        for (int i = 0; i < 4; i++) AdsManager.TryShowInterstitialOnLevelEnd();
        Assert.Equal(atStart + atLevelEnds, Count(Interstitial));
    });

    [Fact]
    public void G18_RewardVideoStopsAtTheDailyLimit() => Fresh.Run(() =>
    {
        StartWith("\"VideosSeenToday\":2", "\"LastVideoDate\":\"" + DateTime.Today.ToString("d") + "\"");
        Play.Lines("press MenuButton", "press ShopButton");
        // The reference is kept because GameObject.Find does not return inactive objects, and the
        // button is expected to be deactivated.
        var ad = GameObject.Find("AdButton");
        Assert.NotNull(ad);
        Play.Lines("press AdButton");
        Assert.Equal(1, Core.Store.GetItemCount("blockBreak"));
        // Two videos were stored for today, so one more press reaches 3 and grants one blockBreak.
        Assert.Equal(3, AdsManager.VideosSeenToday);
        Assert.False(ad.activeSelf);
    });

    [Theory]
    [InlineData(0, 3, null, false)]
    [InlineData(1, 3, null, true)]
    [InlineData(0, 3, "{\"VIDEO_REWARD_DAILY_LIMIT\":4}", true)]
    public void G18_DailyVideoCountStartsAgainOnANewDay(int daysAgo, int seen, string config, bool shown) => Fresh.Run(() =>
    {
        StartWith("\"VideosSeenToday\":" + seen, "\"LastVideoDate\":\"" + DateTime.Today.AddDays(-daysAgo).ToString("d") + "\"", config);
        Play.Lines("press MenuButton", "press ShopButton");
        // The button counts as shown only when an active AdButton can be found.
        Assert.Equal(shown, GameObject.Find("AdButton") != null);
        // A date from an earlier day resets the stored count to 0, while the same day keeps the
        // seeded count. Either way, the date is rewritten to today.
        Assert.Equal(daysAgo == 0 ? seen : 0, DataManager.GetInt(DataManager.DataKey.VideosSeenToday));
        Assert.Equal(DateTime.Today.ToString("d"), DataManager.GetString(DataManager.DataKey.LastVideoDate));
    });
}
