using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using TORVONO;

public static class Tracking {
  public enum EventType {
    None,
    SessionStart,
    SessionEnd,
    LevelStart,
    LevelEnd,
    EnterShop,
    BuyIap,
    UseBoostHint,
    UseBoostBlock,
    ClickRewardVideo,
    UnlockPaidLevels,
    
    // Level specific triggers
    StartLevel1,
    Level1TutorialClick1,
    EndLevel1,
    
    StartLevel2,
    Level2TutorialClick1,
    Level2TutorialClick2,
    Level2TutorialClick3,
    EndLevel2,
    
    StartLevel3,
    Level3TutorialClick1,
    Level3TutorialClick2,
    EndLevel3,
    
    StartLevel7,
    Level7TutorialClick1,
    EndLevel7,
    
    StartLevel9,
    Level9TutorialClick1,
    EndLevel9,
  }

  private enum DataType {
    None,
    BoostCountHint,
    BoostCountBrick,
    IsPayingUser,
    SessionTime,
    TotalTimeInGame,
    IsLevelRepeated,
    LevelRepeatCount,
    LevelSolutionTime,
    LevelSolutionSteps,
    LevelSolutionCrowns,
    TotalSolvedLevels,
    LastPlayedLevel,
    TotalVideoRewardsClicked,
    TimeSpentOnLevel,
    CurrentMovesOnLevel,
  }

  private static Dictionary<string, string> _dataDictionary;
  private static readonly Dictionary<int, string> EventKeys;
  private static readonly Dictionary<int, string> DataKeys;

  static Tracking() {
    FlurryAnalytics.Instance.SetUserId(GetUserId());
    FlurryAnalytics.Instance.StartSession(string.Empty, "YOUR_FLURRY_API_KEY", true);
		_dataDictionary = new Dictionary<string, string>();
		EventKeys = new Dictionary<int, string>();
		DataKeys = new Dictionary<int, string>();

		foreach (EventType eventType in Enum.GetValues(typeof(EventType))) {
			EventKeys.Add((int) eventType, eventType.ToString());
		}
		foreach (DataType dataType in Enum.GetValues(typeof(DataType))) {
			DataKeys.Add((int) dataType, dataType.ToString());
		}
  }

  private static string GetUserId() {
    string userId;
    if (DataManager.TryGetString(DataManager.DataKey.FlurryUserId, out userId)) {
      return userId;
    }

    SHA256 sha256Hash = SHA256.Create();
    userId = GetSha256Hash(sha256Hash, Guid.NewGuid().ToString());
    DataManager.SetString(DataManager.DataKey.FlurryUserId, userId);

    return userId;
  }

  private static string GetSha256Hash(SHA256 shaHash, string input) {
    byte[] data = shaHash.ComputeHash(Encoding.UTF8.GetBytes(input));
    var sBuilder = new StringBuilder();

    for (int i = 0; i < data.Length; i++) {
      sBuilder.Append(data[i].ToString("x2"));
    }

    return sBuilder.ToString();
  }

  public static void TrackEvent(EventType eventType) {
#if UNITY_EDITOR
    return;
#endif
    if (TryPopulateData(eventType)) {
			FlurryAnalytics.Instance.LogEventWithParameters(GetEventKey(eventType), _dataDictionary);
		}
		else {
			FlurryAnalytics.Instance.LogEvent(GetEventKey(eventType));
		}
	}

	private static string GetEventKey(EventType eventType) {
		return EventKeys[(int) eventType];
	}

	private static string GetDataKey(DataType dataKey) {
		return DataKeys[(int) dataKey];
	}

	private static bool TryPopulateData(EventType eventType) {
    if (_dataDictionary == null) {
      _dataDictionary = new Dictionary<string, string>();
    }
    else {
      _dataDictionary.Clear();
    }

		switch (eventType) {
			case EventType.None:
				throw new ArgumentOutOfRangeException("eventType", eventType, null);
			case EventType.SessionStart:
        PushDataForKey(DataType.BoostCountHint);
				PushDataForKey(DataType.BoostCountBrick);
				PushDataForKey(DataType.TotalSolvedLevels);
				PushDataForKey(DataType.IsPayingUser);
				break;
			case EventType.SessionEnd:
				string timestampStart;
        string timestampEnd;
				DataManager.TryGetString(DataManager.DataKey.SessionEndTimestamp, out timestampEnd);
				DataManager.TryGetString(DataManager.DataKey.SessionStartTimestamp, out timestampStart);

				var start = DateTime.Parse(timestampStart, CultureInfo.InvariantCulture);
				var end = DateTime.Parse(timestampEnd, CultureInfo.InvariantCulture);
        double time = (end - start).TotalSeconds;
        _dataDictionary.Add(GetDataKey(DataType.SessionTime), time.ToString(CultureInfo.InvariantCulture));

        int totalTimeOfPreviousSessions;
        DataManager.TryGetInt(DataManager.DataKey.TotalTimeOfPreviousSessions, out totalTimeOfPreviousSessions);
        totalTimeOfPreviousSessions += (int)time;
        DataManager.SetInt(DataManager.DataKey.TotalTimeOfPreviousSessions, totalTimeOfPreviousSessions);

        PushDataForKey(DataType.LastPlayedLevel);
				PushDataForKey(DataType.BoostCountHint);
				PushDataForKey(DataType.BoostCountBrick);
				PushDataForKey(DataType.IsPayingUser);
				break;
			case EventType.LevelStart:
				PushDataForKey(DataType.LastPlayedLevel);
				PushDataForKey(DataType.IsLevelRepeated);
				PushDataForKey(DataType.LevelRepeatCount);
				PushDataForKey(DataType.BoostCountHint);
				PushDataForKey(DataType.BoostCountBrick);
				PushDataForKey(DataType.IsPayingUser);
				PushDataForKey(DataType.SessionTime);
				break;
			case EventType.LevelEnd:
				PushDataForKey(DataType.LastPlayedLevel);
				PushDataForKey(DataType.IsLevelRepeated);
				PushDataForKey(DataType.LevelRepeatCount);
				PushDataForKey(DataType.BoostCountHint);
				PushDataForKey(DataType.BoostCountBrick);
				PushDataForKey(DataType.IsPayingUser);
				PushDataForKey(DataType.SessionTime);
				PushDataForKey(DataType.LevelSolutionTime);
				PushDataForKey(DataType.LevelSolutionSteps);
				PushDataForKey(DataType.LevelSolutionCrowns);
				break;
			case EventType.EnterShop:
				PushDataForKey(DataType.SessionTime);
				PushDataForKey(DataType.TotalSolvedLevels);
				PushDataForKey(DataType.IsPayingUser);
				break;
			case EventType.BuyIap:
				PushDataForKey(DataType.SessionTime);
				PushDataForKey(DataType.TotalSolvedLevels);
				PushDataForKey(DataType.IsPayingUser);
				break;
			case EventType.UseBoostHint:
				PushDataForKey(DataType.LastPlayedLevel);
				PushDataForKey(DataType.IsLevelRepeated);
				PushDataForKey(DataType.LevelRepeatCount);
				PushDataForKey(DataType.BoostCountHint);
				PushDataForKey(DataType.BoostCountBrick);
				PushDataForKey(DataType.IsPayingUser);
				PushDataForKey(DataType.TimeSpentOnLevel);
				PushDataForKey(DataType.CurrentMovesOnLevel);
			  break;
			case EventType.UseBoostBlock:
				PushDataForKey(DataType.LastPlayedLevel);
				PushDataForKey(DataType.IsLevelRepeated);
				PushDataForKey(DataType.LevelRepeatCount);
				PushDataForKey(DataType.BoostCountHint);
				PushDataForKey(DataType.BoostCountBrick);
				PushDataForKey(DataType.IsPayingUser);
				PushDataForKey(DataType.TimeSpentOnLevel);
				PushDataForKey(DataType.CurrentMovesOnLevel);
				break;
			case EventType.ClickRewardVideo:
				PushDataForKey(DataType.TotalVideoRewardsClicked);
				PushDataForKey(DataType.IsPayingUser);
				break;
			case EventType.UnlockPaidLevels:
				PushDataForKey(DataType.TotalTimeInGame);
				PushDataForKey(DataType.BoostCountHint);
				PushDataForKey(DataType.BoostCountBrick);
				PushDataForKey(DataType.IsPayingUser);
				PushDataForKey(DataType.TimeSpentOnLevel);
				PushDataForKey(DataType.CurrentMovesOnLevel);
				break;
			case EventType.StartLevel1:
			case EventType.Level1TutorialClick1:
			case EventType.EndLevel1:
			case EventType.StartLevel2:
			case EventType.Level2TutorialClick1:
			case EventType.Level2TutorialClick2:
			case EventType.Level2TutorialClick3:
			case EventType.EndLevel2:
			case EventType.StartLevel3:
			case EventType.Level3TutorialClick1:
			case EventType.Level3TutorialClick2:
			case EventType.EndLevel3:
			case EventType.StartLevel7:
			case EventType.Level7TutorialClick1:
			case EventType.EndLevel7:
			case EventType.StartLevel9:
			case EventType.Level9TutorialClick1:
			case EventType.EndLevel9:
				return false;
			default:
				throw new ArgumentOutOfRangeException("eventType", eventType, null);
		}
    return true;
	}

  private static void PushDataForKey(DataType dataType) {
    string dataKey = GetDataKey(dataType);
    string dataValue;
    switch (dataType) {
      case DataType.None:
        throw new ArgumentOutOfRangeException("dataType", dataType, null);
      case DataType.BoostCountHint:
        dataValue = GameManager.HintPowerupsAmount.ToString();
        break;
      case DataType.BoostCountBrick:
        dataValue = GameManager.BrickPowerupsAmount.ToString();
        break;
      case DataType.IsPayingUser:
        dataValue = GameManager.IsPayingUser.ToString();
        break;
      case DataType.SessionTime:
        dataValue = ((int)GameManager.SessionTime).ToString();
        break;
      case DataType.IsLevelRepeated:
        dataValue = (DataManager.GetAttemptsCount(LevelManager.Instance.CurrentLevelId) > 1).ToString();
        break;
      case DataType.LevelRepeatCount:
        dataValue = (DataManager.GetAttemptsCount(LevelManager.Instance.CurrentLevelId) - 1).ToString();
        break;
      case DataType.LevelSolutionTime:
      case DataType.TimeSpentOnLevel:
        dataValue = ((int)GameManager.LevelTime).ToString();
        break;
      case DataType.LevelSolutionSteps:
        dataValue = GameManager.Instance.MovesDone.ToString();
        break;
      case DataType.TotalSolvedLevels:
        dataValue = LevelManager.SolvedLevelsCount.ToString();
        break;
      case DataType.TotalVideoRewardsClicked:
        dataValue = AdsManager.VideosSeenThisSession.ToString();
        break;
      case DataType.TotalTimeInGame:
        int totalTimeOfPreviousSessions = DataManager.GetInt(DataManager.DataKey.TotalTimeOfPreviousSessions);
        totalTimeOfPreviousSessions += (int)GameManager.SessionTime;
        dataValue = totalTimeOfPreviousSessions.ToString();
        break;
      case DataType.LastPlayedLevel:
        dataValue = (DataManager.GetInt(DataManager.DataKey.LastPlayedLevel) + 1).ToString();
        break;
      case DataType.LevelSolutionCrowns:
        dataValue = LevelManager.Instance.GetCrownsForCurrentSolution().ToString();
        break;
      case DataType.CurrentMovesOnLevel:
        dataValue = GameManager.Instance.MovesDone.ToString();
        break;
      default:
        throw new ArgumentOutOfRangeException("dataType", dataType, null);
    }
    _dataDictionary.Add(dataKey, dataValue);
  }
}
