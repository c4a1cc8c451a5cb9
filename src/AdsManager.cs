/*
 * Gates interstitial ads and counts reward videos per session and per day. No interstitial shows
 * after either purchase or during the early sessions set by remote config. The daily count is
 * stored through DataManager and reset when it is read on a new date.
 */
using System;

public static class AdsManager
{
    public static int VideosSeenThisSession { get; private set; }

    public static bool AdsDisabled =>
        Core.Store.IsItemPurchased("deluxePack") || Core.Store.IsItemPurchased("hintPack");
    
    /// <summary>
    /// Reading this writes storage: on first use or on a new date it stores today and sets the
    /// count to 0. The date is compared as short-date text in the current culture.
    /// </summary>
    public static int VideosSeenToday
    {
        get
        {
            string today = DateTime.Today.ToString("d");
            if (!DataManager.TryGetString(DataManager.DataKey.LastVideoDate, out string lastVideoDateString))
            {
                DataManager.SetString(DataManager.DataKey.LastVideoDate, today, true);
                DataManager.SetInt(DataManager.DataKey.VideosSeenToday, 0);
                return 0;
            }
            
            if (lastVideoDateString != today)
            {
                DataManager.SetString(DataManager.DataKey.LastVideoDate, today, true);
                DataManager.SetInt(DataManager.DataKey.VideosSeenToday, 0);
                return 0;
            }
            
            return DataManager.GetInt(DataManager.DataKey.VideosSeenToday);
        }
    }

    /// <summary>
    /// Falls back to 3 only when the config value is not an integer; a parsed zero or negative
    /// value is returned as is.
    /// </summary>
    public static int VideosAvailablePerDay
    {
        get
        {
            string variable = Core.Plugins.Config.GetParameter("VIDEO_REWARD_DAILY_LIMIT", "3");
            if (int.TryParse(variable, out int amount))
                return amount;
            else 
                return 3;
        }
    }

    private static int InterstitialLevelEndInterval
    {
        get
        {
            string variable = Core.Plugins.Config.GetParameter("INTERSTITIAL_LEVEL_END_INTERVAL", "3");
            if (int.TryParse(variable, out int interval))
                return interval;
            else 
                return 3;
        }
    }
    
    private static int AdFreeSessionsAmount
    {
        get
        {
            string variable = Core.Plugins.Config.GetParameter("INTERSTITIAL_FREE_SESSIONS", "1");
            if (int.TryParse(variable, out int amount))
                return amount;
            else 
                return 1;
        }
    }
    
    /// <summary>
    /// With the default of 1, sessions numbered 1 or lower get no interstitials.
    /// </summary>
    private static bool IsAdFreeSession => GameManager.SessionNumber <= AdFreeSessionsAmount;

    private static int _levelEndInterstitialSkipCount;
    private static bool _initialized;

    /// <summary>
    /// Only the first call resets the session counters; later calls return at once.
    /// </summary>
    public static void Initialize()
    {
        if (_initialized) return;
        _initialized = true;
        VideosSeenThisSession = 0;
        _levelEndInterstitialSkipCount = 0;
    }

    public static void RegisterRewardVideo()
    {
        VideosSeenThisSession++;
        // Reading the property first lets a new day reset the stored count before it is
        // incremented.
        int seen = VideosSeenToday;
        DataManager.SetInt(DataManager.DataKey.VideosSeenToday, seen + 1);
    }

    public static void TryShowInterstitialOnGameStart()
    {
        if (AdsDisabled || IsAdFreeSession) return;
        string variable = Core.Plugins.Config.GetParameter("INTERSTITIAL_START_ON", "FALSE");
        // An unparseable value counts as off, so the start ad needs an explicit true.
        if (!bool.TryParse( variable, out bool enableInterstitialOnStart) || !enableInterstitialOnStart) return;
        Core.Adverts.Interstitials.Show(Keys.InterstitialVariant);
    }

    public static void TryShowInterstitialOnLevelEnd()
    {
        if (AdsDisabled || IsAdFreeSession) return;
        string variable = Core.Plugins.Config.GetParameter("INTERSTITIAL_LEVEL_END_ON", "TRUE");
        // Here an unparseable value counts as on; only an explicit false turns level-end ads off.
        if (bool.TryParse( variable, out bool enableInterstitialOnLevelEnd) && !enableInterstitialOnLevelEnd) return;
        // With interval 3 the count goes 0→1→2→3 and the fourth call shows an ad and resets it, so
        // an ad comes every fourth level end; interval 0 shows one every call.
        if (_levelEndInterstitialSkipCount >= InterstitialLevelEndInterval)
        {
            _levelEndInterstitialSkipCount = 0;
            Core.Adverts.Interstitials.Show(Keys.InterstitialVariant);
        }
        else
        {
            _levelEndInterstitialSkipCount++;
        }
    }

    public static class Keys
    {
        public const string InterstitialVariant = "default";
        public const string VideoVariant = "default";
    }
}
