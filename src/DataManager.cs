/*
 * Stores typed game values by enum key in one persistent string and int container, plus a
 * per-level attempt array, both fetched from Core.Data when the class is first used in play mode.
 * Each accessor maps the enum to its name, checks the key against a fixed type table, then reads
 * or writes the container. Setters only flag a save for later unless skipSave is set; attempt
 * changes save their property at once.
 */
using System;
using System.Collections.Generic;
using Database;
using UnityEngine;

public static class DataManager
{
    private static Dictionary<int, string> _dataKeys;
    private static readonly DataContainer Data;
    private static readonly LevelAttemptsContainer LevelAttempts;
    private static readonly string DataPropertyKey;
    private static readonly string LevelAttemptsKey;
    
    static DataManager()
    {
        DataPropertyKey = nameof(DataContainer);
        LevelAttemptsKey = nameof(LevelAttemptsContainer);
        // Outside play mode the constructor stops here, so Data, LevelAttempts and the key map
        // stay null and any accessor fails.
        if (!Application.isPlaying) return;
        var dataProperty = Core.Data.GetProperty<DataContainer>(DataPropertyKey);
        // A missing stored container is replaced by a new empty one on the property, so later
        // reads never see null.
        if (dataProperty.Value == null)
            dataProperty.Value = new DataContainer();
        
        // Data holds the property's own object, so the setters below change that object in place.
        Data = dataProperty.Value;
        
        var attemptsProperty = Core.Data.GetProperty<LevelAttemptsContainer>(LevelAttemptsKey);
        if (attemptsProperty.Value == null)
            attemptsProperty.Value = new LevelAttemptsContainer();
        
        LevelAttempts = attemptsProperty.Value;
        
        Initialize();
    }

    private static void Initialize()
    {
        // Enum.GetNames returns names ordered by value, so position i matches value i only while
        // DataKey values run 0, 1, 2… with no gaps; the lookups below index by (int)key and depend
        // on that.
        _dataKeys = new Dictionary<int, string>();
        string[] keys = Enum.GetNames(typeof(DataKey));
        for (int i = 0; i < keys.Length; i++)
            _dataKeys.Add(i, keys[i]);
    }

    /// <summary>
    /// Marks data inside GameManager to be saved on pause/quit events
    /// </summary>
    public static void Save()
    {
        // Only sets a dirty flag; the actual write happens when GameManager acts on it.
        GameManager.Instance.SaveDataDirty = true;
    }

    /// <summary>
    /// Saves all data immediately
    /// </summary>
    public static void SaveImmediately()
    {
        Core.Data.SaveAll();
    }

    private static Type GetDataType(DataKey key)
    {
        // Every key must appear in one case; a key left out throws, so new DataKey members need a
        // case here.
        switch (key)
        {
            case DataKey.UnlockedLevels:
            case DataKey.CrownsCompleted:
            case DataKey.SessionStartTimestamp:
            case DataKey.SessionEndTimestamp:
            case DataKey.LastVideoDate:
            case DataKey.FlurryUserId:
                return typeof(string);

            case DataKey.TutorialsPassed:
            case DataKey.LastPlayedLevel:
            case DataKey.UnlockedChaptersMask:
            case DataKey.CrownsAmount:
            case DataKey.BrickPowerupsAmount:
            case DataKey.HintPowerupsAmount:
            case DataKey.TotalTimeOfPreviousSessions:
            case DataKey.VideosSeenToday:
            case DataKey.SessionNumber:
                return typeof(int);
            
            case DataKey.PaidLevelsUnlocked:
            case DataKey.AdsDisabled:
            case DataKey.IsPayingUser:
            case DataKey.HasUserRatedApp:
                return typeof(bool);
            
            default:
                throw new ArgumentOutOfRangeException(nameof(key), key, null);
        }
    }

    #region Integers

    /// <summary>
    /// A key of another type throws instead of writing; skipSave true writes the value but leaves
    /// the dirty flag unset.
    /// </summary>
    public static void SetInt(DataKey key, int value, bool skipSave = false)
    {
        if (GetDataType(key) != typeof(int))
            throw new Exception($"Data with key {_dataKeys[(int) key]} is not of int type!");

        Data.SetInt(_dataKeys[(int) key], value);
        if (!skipSave)
            Save();
    }

    /// <summary>
    /// Returns false with 0 both for a key of another type and for a key never written.
    /// </summary>
    public static bool TryGetInt(DataKey key, out int value)
    {
        if (GetDataType(key) != typeof(int))
        {
            value = 0;
            return false;
        }

        string dataKey = _dataKeys[(int) key];
        if (!Data.HasIntKey(dataKey))
        {
            value = 0;
            return false;
        }

        value = Data.GetInt(dataKey, 0);
        return true;
    }

    /// <summary>
    /// Cannot tell a stored 0 from a missing or mistyped key; use TryGetInt when that matters.
    /// </summary>
    public static int GetInt(DataKey key)
    {
        if (GetDataType(key) != typeof(int))
        {
            return 0;
        }

        string dataKey = _dataKeys[(int) key];
        if (!Data.HasIntKey(dataKey))
        {
            return 0;
        }

        return Data.GetInt(dataKey, 0);
    }

    #endregion

    #region Strings

    public static void SetString(DataKey key, string value, bool skipSave = false)
    {
        if (GetDataType(key) != typeof(string))
            throw new Exception($"Data with key {_dataKeys[(int) key]} is not of string type!");

        Data.SetString(_dataKeys[(int) key], value);
        if (!skipSave)
            Save();
    }

    /// <summary>
    /// Missing or mistyped keys give false and an empty string.
    /// </summary>
    public static bool TryGetString(DataKey key, out string value)
    {
        if (GetDataType(key) != typeof(string))
        {
            value = string.Empty;
            return false;
        }

        string dataKey = _dataKeys[(int) key];
        if (!Data.HasStringKey(dataKey))
        {
            value = string.Empty;
            return false;
        }

        value = Data.GetString(dataKey, string.Empty);
        return true;
    }

    /// <summary>
    /// Returns an empty string when the key is missing or not a string key.
    /// </summary>
    public static string GetString(DataKey key)
    {
        if (GetDataType(key) != typeof(string))
        {
            return string.Empty;
        }

        string dataKey = _dataKeys[(int) key];
        if (!Data.HasStringKey(dataKey))
        {
            return string.Empty;
        }

        return Data.GetString(dataKey, string.Empty);
    }

    #endregion

    #region Bools
    
    public static void SetBool(DataKey key, bool value, bool skipSave = false)
    {
        if (GetDataType(key) != typeof(bool))
            throw new Exception($"Data with key {_dataKeys[(int) key]} is not of bool type!");

        // Bools share the int dictionary, stored as 1 or 0; names differ per key, so they never
        // clash with int keys.
        Data.SetInt(_dataKeys[(int) key], value ? 1 : 0);
        if (!skipSave)
            Save();
    }

    public static bool TryGetBool(DataKey key, out bool value)
    {
        if (GetDataType(key) != typeof(bool))
        {
            value = false;
            return false;
        }

        string dataKey = _dataKeys[(int) key];
        if (!Data.HasIntKey(dataKey))
        {
            value = false;
            return false;
        }

        // Only a stored 1 reads as true; any other int reads as false.
        value = Data.GetInt(dataKey, 0) == 1;
        return true;
    }

    public static bool GetBool(DataKey key)
    {
        if (GetDataType(key) != typeof(bool))
        {
            return false;
        }

        string dataKey = _dataKeys[(int) key];
        if (!Data.HasIntKey(dataKey))
        {
            return false;
        }

        return Data.GetInt(dataKey, 0) == 1;
    }
    
    #endregion
    
    #region Containers
    
    [Serializable]
    public class DataContainer
    {
        public readonly Dictionary<string, string> stringDict;
        public readonly Dictionary<string, int> intDict;

        public DataContainer()
        {
            stringDict = new Dictionary<string, string>();
            intDict = new Dictionary<string, int>();
        }

        /// <summary>
        /// Overwrites an existing key or adds a new one, so repeated sets never throw.
        /// </summary>
        public void SetInt(string key, int value)
        {
            if (intDict.ContainsKey(key))
                intDict[key] = value;
            else
                intDict.Add(key, value);
        }

        public int GetInt(string key, int defaultValue)
        {
            return intDict.ContainsKey(key) ? intDict[key] : defaultValue;
        }

        public void SetString(string key, string value)
        {
            if (stringDict.ContainsKey(key))
                stringDict[key] = value;
            else
                stringDict.Add(key, value);
        }

        /// <summary>
        /// The default is returned only when the key is absent, never for a stored null.
        /// </summary>
        public string GetString(string key, string defaultValue)
        {
            return stringDict.ContainsKey(key) ? stringDict[key] : defaultValue;
        }

        public bool HasIntKey(string key)
        {
            return intDict.ContainsKey(key);
        }

        public bool HasStringKey(string key)
        {
            return stringDict.ContainsKey(key);
        }
        
        /// <summary>
        /// Empties both dictionaries; accessors then report every key as missing.
        /// </summary>
        public void Clear()
        {
            stringDict.Clear();
            intDict.Clear();
        }
    }

    [Serializable]
    public class LevelAttemptsContainer
    {
        public readonly int[] attempts;

        public LevelAttemptsContainer()
        {
            // Fixed at 108 entries, so valid level ids are 0 to 107.
            attempts = new int[108];
        }
    }

    #endregion
    
    public static void IncreaseLevelAttempts(int levelId)
    {
        // A levelId outside 0–107 throws IndexOutOfRangeException.
        LevelAttempts.attempts[levelId]++;
        // Saves this property right away, unlike the setters above, which only flag a save.
        Core.Data.SaveProperty(LevelAttemptsKey);
    }

    public static int GetAttemptsCount(int levelId)
    {
        return LevelAttempts.attempts[levelId];
    }
    
    /// <summary>
    /// Values must stay contiguous from 0 for the name map built in Initialize.
    /// </summary>
    public enum DataKey
    {
        UnlockedLevels = 0,
        TutorialsPassed = 1,
        LastPlayedLevel = 2,
        CrownsCompleted = 3,
        PaidLevelsUnlocked = 4,
        UnlockedChaptersMask = 5,
        CrownsAmount = 6,
        BrickPowerupsAmount = 7,
        HintPowerupsAmount = 8,
        AdsDisabled = 9,
        IsPayingUser = 10,
        SessionStartTimestamp = 11,
        SessionEndTimestamp = 12,
        TotalTimeOfPreviousSessions = 13,
        LastVideoDate = 14,
        VideosSeenToday = 15,
        SessionNumber = 16,
        FlurryUserId = 17,
        HasUserRatedApp = 18,
    }
}
