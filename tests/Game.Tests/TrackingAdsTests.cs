using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class TrackingAdsTests
{
    const string Interstitial = "Adverts: interstitial 'default' shown";

    /// <summary>Sets what the next start finds: save data ints and strings, remote config, an item bought.</summary>
    static void Given(string ints = "", string strings = "", string config = null, string bought = null)
    {
        AppContext.SetData("TrackingAdsTests.save", "{\"DataContainer\":{\"stringDict\":{" + strings + "},\"intDict\":{" + ints + "}}}");
        AppContext.SetData("TrackingAdsTests.config", config);
        AppContext.SetData("TrackingAdsTests.bought", bought);
    }

    static void StartGiven()
    {
        var dir = Directory.CreateTempSubdirectory("game-test").FullName;
        File.WriteAllText(Path.Combine(dir, "save.json"), (string)AppContext.GetData("TrackingAdsTests.save"));
        if (AppContext.GetData("TrackingAdsTests.config") is string config) File.WriteAllText(Path.Combine(dir, "remoteconfig.json"), config);
        if (AppContext.GetData("TrackingAdsTests.bought") is string bought) Core.Store.MarkPurchasedForTest(bought);
        Play.Game(dir);
    }

    static int Arg(string name) => (int)AppContext.GetData("TrackingAdsTests." + name);

    /// <summary>Index of the analytics line that matches <paramref name="line"/>, '#' standing for a number.</summary>
    static int Event(string line)
    {
        var lines = Play.Log.ToString().Split('\n');
        var pattern = new Regex("^Analytics: event " + Regex.Escape(line).Replace("\\#", "\\d+") + "$");
        int i = Array.FindIndex(lines, l => pattern.IsMatch(l));
        Assert.True(i >= 0, "no line 'Analytics: event " + line + "' in\n" + Play.Log);
        return i;
    }

    static int Count(string line) => Play.Log.ToString().Split('\n').Count(l => l == line);

    /// <summary>Solves levels 1 to 3 by tapping where the tutorial hand points.</summary>
    static void PlayFirstThreeLevels()
    {
        while (LevelManager.Instance.CurrentLevelId < 3)
        {
            var p = GameManager.Instance.MainCamera.WorldToScreenPoint(GameObject.Find("TutorialHand").transform.position - new Vector3(50, 50, -50));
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
        Event("LevelStart {LastPlayedLevel=1, IsLevelRepeated=False, LevelRepeatCount=0, BoostCountHint=0, BoostCountBrick=0, IsPayingUser=False, SessionTime=#}");
        Event("LevelEnd {LastPlayedLevel=1, IsLevelRepeated=False, LevelRepeatCount=0, BoostCountHint=0, BoostCountBrick=0, IsPayingUser=False, SessionTime=#, LevelSolutionTime=#, LevelSolutionSteps=1, LevelSolutionCrowns=3}");
        Event("EnterShop {SessionTime=#, TotalSolvedLevels=1, IsPayingUser=False}");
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
        LevelManager.LoadLevel(0);
        Play.Lines("wait 3.5", tap);
        Event("LevelEnd {LastPlayedLevel=1, IsLevelRepeated=True, LevelRepeatCount=1, BoostCountHint=0, BoostCountBrick=0, IsPayingUser=False, SessionTime=#, LevelSolutionTime=#, LevelSolutionSteps=1, LevelSolutionCrowns=3}");
        Assert.Equal(2, DataManager.GetAttemptsCount(0));
    });

    [Fact]
    public void G17_NextStartReportsTheLastSessionsEndInAnyCulture()
    {
        Given("\"SessionNumber\":1,\"TotalTimeOfPreviousSessions\":10,\"LastPlayedLevel\":4",
            "\"SessionStartTimestamp\":\"12/13/2026 10:00:00\",\"SessionEndTimestamp\":\"12/13/2026 10:01:30\"", bought: "fullGame");
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Fresh.Run(G17_SessionEnd);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    static void G17_SessionEnd()
    {
        StartGiven();
        int end = Event("SessionEnd {SessionTime=90, LastPlayedLevel=5, BoostCountHint=0, BoostCountBrick=0, IsPayingUser=True}");
        Assert.True(end < Event("SessionStart {BoostCountHint=0, BoostCountBrick=0, TotalSolvedLevels=0, IsPayingUser=True}"));
        Assert.Equal(100, DataManager.GetInt(DataManager.DataKey.TotalTimeOfPreviousSessions));
        Assert.Equal(2, GameManager.SessionNumber);
    }

    [Fact]
    public void G18_StartAndLevelEndInterstitialsFollowRemoteConfig()
    {
        Given("\"SessionNumber\":1", config: "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":1}");
        Fresh.Run(() =>
        {
            StartGiven();
            Assert.Equal(1, Count(Interstitial));
            PlayFirstThreeLevels();
            var lines = Play.Log.ToString().Split('\n');
            Assert.Equal(2, Count(Interstitial));
            Assert.Equal(Interstitial, lines[Array.IndexOf(lines, "Analytics: event EndLevel2") + 1]);
        });
    }

    [Theory]
    [InlineData(1, "{}", null, 0, 1)]
    [InlineData(1, "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":0}", null, 1, 4)]
    [InlineData(1, "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_ON\":\"FALSE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":0}", null, 1, 0)]
    [InlineData(0, "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":0}", null, 0, 0)]
    [InlineData(0, "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":0,\"INTERSTITIAL_FREE_SESSIONS\":0}", null, 1, 4)]
    [InlineData(1, "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":0}", "deluxePack", 0, 0)]
    [InlineData(1, "{\"INTERSTITIAL_START_ON\":\"TRUE\",\"INTERSTITIAL_LEVEL_END_INTERVAL\":0}", "hintPack", 0, 0)]
    public void G18_InterstitialsOnStartAndOverFourLevelEnds(int sessionsBefore, string config, string bought, int atStart, int atLevelEnds)
    {
        Given("\"SessionNumber\":" + sessionsBefore, config: config, bought: bought);
        AppContext.SetData("TrackingAdsTests.atStart", atStart);
        AppContext.SetData("TrackingAdsTests.atLevelEnds", atLevelEnds);
        Fresh.Run(() =>
        {
            StartGiven();
            Assert.Equal(Arg("atStart"), Count(Interstitial));
            for (int i = 0; i < 4; i++) AdsManager.TryShowInterstitialOnLevelEnd();
            Assert.Equal(Arg("atStart") + Arg("atLevelEnds"), Count(Interstitial));
        });
    }

    [Fact]
    public void G18_RewardVideoStopsAtTheDailyLimit()
    {
        Given("\"VideosSeenToday\":2", "\"LastVideoDate\":\"" + DateTime.Today.ToString("d") + "\"");
        Fresh.Run(() =>
        {
            StartGiven();
            Play.Lines("press MenuButton", "press ShopButton");
            var ad = GameObject.Find("AdButton");
            Assert.NotNull(ad);
            Play.Lines("press AdButton");
            Assert.Equal(1, Core.Store.GetItemCount("blockBreak"));
            Assert.Equal(3, AdsManager.VideosSeenToday);
            Assert.False(ad.activeSelf);
        });
    }

    [Theory]
    [InlineData(0, 3, null, false)]
    [InlineData(1, 3, null, true)]
    [InlineData(0, 3, "{\"VIDEO_REWARD_DAILY_LIMIT\":4}", true)]
    public void G18_DailyVideoCountStartsAgainOnANewDay(int daysAgo, int seen, string config, bool shown)
    {
        Given("\"VideosSeenToday\":" + seen, "\"LastVideoDate\":\"" + DateTime.Today.AddDays(-daysAgo).ToString("d") + "\"", config);
        AppContext.SetData("TrackingAdsTests.shown", shown ? 1 : 0);
        AppContext.SetData("TrackingAdsTests.seen", daysAgo == 0 ? seen : 0);
        Fresh.Run(() =>
        {
            StartGiven();
            Play.Lines("press MenuButton", "press ShopButton");
            Assert.Equal(Arg("shown") == 1, GameObject.Find("AdButton") != null);
            Assert.Equal(Arg("seen"), DataManager.GetInt(DataManager.DataKey.VideosSeenToday));
            Assert.Equal(DateTime.Today.ToString("d"), DataManager.GetString(DataManager.DataKey.LastVideoDate));
        });
    }
}
