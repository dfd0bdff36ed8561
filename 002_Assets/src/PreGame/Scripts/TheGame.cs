/*
 * Holds the static selection for the next play session: level, lane count, difficulty, game mode,
 * speed and timing values. Load records analytics for items bought before play and for the chosen
 * guardians. It then stores the selection and the loading-screen inputs, fades out and loads the
 * loading scene. Setting Mode, Difficulty or GameMode through their properties also saves them as
 * preferences in Options, while Reset writes the backing fields directly. The preset methods set
 * lane count, difficulty and speed multiplier together.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class TheGame
{
  public static int SessionStartPlayCount;
  public static int SessionEndPlayCount;

  public static string LevelId = null;
  static Lane _lane = Lane.None;
  public static Difficulty _difficulty = Difficulty.None;
  public static string Audio = "full";
  public static string PlayRequestId = null;
  public static DerpBool IsPaid = false;
  public static string Currency;
  public static string PlayType;
  public static bool PlayByWatchAds;

  public static void Load(string levelId, bool isPaid, string currency)
  {
    Load(levelId, isPaid, currency, null);
  }

  public static void Load(string levelId, bool isPaid, string currency, PreGameItemMeta[] items, string themeProductId = null, string[] guardianInstanceIds = null)
  {
    if (items != null)
    {
      foreach (var i in items)
      {
        // The price falls back to 0 when the input value is not positive.
        long price = 0;
        if (i.buyConversion.InputValue > 0)
        {
          price = i.buyConversion.InputValue;
        }

        // Coin-keyed items are reported as coin spending and any other key as gem spending. Both
        // branches skip items whose OutputCurrentAmount is -1 and report only when the current
        // amount is below OutputValue.
        if (i.buyConversion.Input.conversionKey == ConversionKey.ThapCoin)
        {
          if (i.buyConversion.OutputCurrentAmount == -1)
          {
            continue;
          }
          else if( i.buyConversion.OutputCurrentAmount< i.buyConversion.OutputValue)
          {
            MeldaniaAnalyticsTagManager.TrackEventInGameCoinSpent(price, i);
            MeldaniaAnalyticsTagManager.TrackEventInGameItemPurchaseCoin(price, i, "In-Game");
          }
              
        }
        else
        {
          if (i.buyConversion.OutputCurrentAmount == -1)
          {
            continue;
          }

          if (i.buyConversion.OutputCurrentAmount < i.buyConversion.OutputValue)
          {
            MeldaniaAnalyticsTagManager.TrackEventInGameGemSpent(price, i);
            MeldaniaAnalyticsTagManager.TrackEventInGameItemPurchaseGem(price, i, "In-Game");
          }
        }
      }
    }

    if (guardianInstanceIds != null)
    {
      string guardianIds = string.Empty;

      // Names are joined with underscores, so guardians named A, B and C give "A_B_C"; each
      // guardian is also tracked on its own.
      for (int i = 0; i < guardianInstanceIds.Length; i++)
      {
        guardianIds += GuardianInstance.Get(guardianInstanceIds[i]).Name;
        MeldaniaAnalyticsTagManager.TrackEventGuardian("used", GuardianInstance.Get(guardianInstanceIds[i]).Name, 1L);
        if(i<(guardianInstanceIds.Length -1))
        {
          guardianIds+="_";
        }
      }
      MeldaniaAnalyticsTagManager.TrackEventUseGuardian("use in song", guardianIds);

    }

    LevelId = levelId;
    IsPaid = isPaid;
    Currency = currency;

    // Built from the predicted play mode and the currency, joined by an underscore.
    PlayType = PlayRequest.PredictPlayMode(IsThapsterMode, levelId) + "_" + currency;

    // The loading screen receives its inputs through these static fields, so they are set before
    // the scene load starts.
    PlayLoadingScreenCross.currency = currency;
    PlayLoadingScreenCross.items = items;
    PlayLoadingScreenCross.themeProductId = themeProductId;
    PlayLoadingScreenCross.guardianInstanceIds = guardianInstanceIds;
    // The scene, named after the PlayLoadingScreen type, loads only when the 3-second fade
    // finishes.
    ScreenFader.FadeIn(3f, delegate
    {
      SceneManager.LoadScene(typeof(PlayLoadingScreen).Name);
    }
    );
  }

  public static void Reset()
  {
    // Writes the backing fields rather than the properties, so the Options preferences keep their
    // values; Currency, Audio and the speed values are not reset.
    LevelId = null;
    _lane = Lane.None;
    _difficulty = Difficulty.None;
    PlayRequestId = null;
    IsPaid = false;
    PlayType = null;
    _gameMode = TheGameMode.None;
    PlayByWatchAds = false;
  }

  public static DerpBool IsThapsterMode
  {
    get { return false; }
    set { }
  }

  public static GamePlayMode GamePlayMode
  {
    get
    {
      if (IsThapsterMode)
      {
        return GamePlayMode.Thapster;
      }
      return GamePlayMode.Standard;
    }
    set
    {
      if (value == GamePlayMode.Thapster)
      {
        IsThapsterMode = true;
      }
      else
      {
        IsThapsterMode = false;
      }
    }
  }

  /// <summary>
  /// Setting the lane mode also saves it as the preferred lane.
  /// </summary>
  public static Lane Mode
  {
    get { return _lane; }
    set
    {
      _lane = value;
      Options.PreferredLane = _lane;
    }
  }

  public static Lane Lane
  {
    get { return Mode; }
  }

  public static Difficulty Difficulty
  {
    get { return _difficulty; }
    set
    {
      _difficulty = value;
      Options.PreferredDifficulty = _difficulty;
    }
  }

  public static Difficulty UserPreferredDifficulty
  {
    get { return Options.PreferredDifficulty; }
  }

  /// <summary>
  /// Reset sets this to None, not back to this initial value.
  /// </summary>
  private static TheGameMode _gameMode = TheGameMode.YouTube;

  public static TheGameMode GameMode
  {
    get { return _gameMode; }
    set
    {
      _gameMode = value;
      Options.PreferredGameMode = _gameMode;
    }
  }

  public static TheGameMode UserPreferredGameMode
  {
    get { return Options.PreferredGameMode; }
  }

  private static TheGameState _state = TheGameState.None;

  public static TheGameState State
  {
    get { return _state; }
    set
    {
      // Assigns only when the value changes.
      if (_state != value)
      {
        _state = value;
      }
    }
  }

  public static int Lanes
  {
    get
    {
      // Any mode other than the three lane values, including None, reads as 5.
      switch (Mode)
      {
        case Lane.lane3:
          return 3;
        case Lane.lane4:
          return 4;
        case Lane.lane5:
          return 5;

        // Default
        default:
          return 5;
      }
    }
    set
    {
      // Unsupported counts fall back to 5 lanes, so setting 7 selects lane5.
      switch (value)
      {
        case 3:
          Mode = Lane.lane3;
          break;
        case 4:
          Mode = Lane.lane4;
          break;
        case 5:
          Mode = Lane.lane5;
          break;

        // Default
        default:
          Mode = Lane.lane5;
          break;
      }
    }
  }

  /// <summary>
  /// Set the old-fashioned way, according to GameMode
  /// </summary>
  [Obsolete]
  public static void SetDifficultyAuto(Difficulty difficulty)
  {
    // When GameMode holds its initial value, easy maps to the 4-lane easy preset and anything else
    // to 4-lane hard. In Classic, hard, medium and every other value map to the 5-, 4- and 3-lane
    // presets. Any other game mode changes nothing.
    if (TheGame.GameMode == TheGameMode.YouTube)
    {
      if (difficulty == Difficulty.easy)
      {
        Set4KeyEasy();
      }
      else
      {
        Set4KeyHard();
      }
    }
    else if (TheGame.GameMode == TheGameMode.Classic)
    {
      if (difficulty == Difficulty.hard)
      {
        Set5KeyHard();
      }
      else if (difficulty == Difficulty.medium)
      {
        Set4KeyMedium();
      }
      else
      {
        Set3KeyEasy();
      }
    }
  }

  public static Difficulty GetNextDifficulty(Difficulty curdiff)
  {
    // With select mode enabled, difficulty cycles easy, medium, hard and back to easy. Otherwise
    // it alternates between easy and hard, and medium stays. Any other value comes back unchanged.
    if (GlobalManager.instance.IsSelectModeEnable())
    {
      if (curdiff == Difficulty.easy)
      {
        return Difficulty.medium;
      }
      else if (curdiff == Difficulty.medium)
      {
        return Difficulty.hard;
      }
      else if (curdiff == Difficulty.hard)
      {
        return Difficulty.easy;
      }
      else
      {
        return curdiff;
      }
    }
    else
    {
      if (curdiff == Difficulty.easy)
      {
        return Difficulty.hard;
      }
      else if (curdiff == Difficulty.hard)
      {
        return Difficulty.easy;
      }
      else
      {
        return curdiff;
      }
    }
  }

  public static void ToggleNextDifficulty()
  {
    Difficulty curDiff = Difficulty;

    // In the initial game mode the value toggles between the two 4-lane presets, with any non-easy
    // value going to easy. Every other game mode cycles the 3-, 4- and 5-lane presets, and a
    // difficulty other than easy, medium or hard changes nothing.
    if (TheGame.GameMode == TheGameMode.YouTube)
    {

      if (curDiff == Difficulty.easy)
      {
        MeldaniaAnalyticsTagManager.TrackEventDifficultyChange("Top Menu", "hard");
        Set4KeyHard();
      }
      else
      {
        MeldaniaAnalyticsTagManager.TrackEventDifficultyChange("Top Menu", "easy");
        Set4KeyEasy();
      }
    }
    else if (curDiff == Difficulty.easy)
    {
      MeldaniaAnalyticsTagManager.TrackEventDifficultyChange("Top Menu", "medium");
      Set4KeyMedium();
    }
    else if (curDiff == Difficulty.medium)
    {
      MeldaniaAnalyticsTagManager.TrackEventDifficultyChange("Top Menu", "hard");
      Set5KeyHard();
    }
    else if (curDiff == Difficulty.hard)
    {
      MeldaniaAnalyticsTagManager.TrackEventDifficultyChange("Top Menu", "easy");
      Set3KeyEasy();
    }
  }

  public static void Set3KeyEasy()
  {
    // Each preset goes through the Mode and Difficulty setters, so it also saves both preferences.
    Mode = Lane.lane3;
    Difficulty = Difficulty.easy;
    Speed_Multiplier = 1;
  }

  public static void Set4KeyMedium()
  {
    Mode = Lane.lane4;
    Difficulty = Difficulty.medium;
    Speed_Multiplier = 2;
  }

  public static void Set5KeyHard()
  {
    Mode = Lane.lane5;
    Difficulty = Difficulty.hard;
    Speed_Multiplier = 3;
  }

  public static void Set4KeyEasy()
  {
    Mode = Lane.lane4;
    Difficulty = Difficulty.easy;
    Speed_Multiplier = 1;
  }

  public static void Set4KeyHard()
  {
    Mode = Lane.lane4;
    Difficulty = Difficulty.hard;
    Speed_Multiplier = 3;
  }

  public static int GetDefaultSpeedMultiplier(Difficulty diff)
  {
    // Uses the enum's underlying value capped at 3, so any value above 3 yields 3.
    return Mathf.Min((int) diff, 3);
  }

  public static readonly float Speed_Base = 3;
  public static float Speed_SongSpeed = 1;
  public static float Speed_Multiplier = 1;

  public static string LevelMod = "Normal";

  public static readonly float Lane_Radius = 75;

  /// <summary>
  /// User timing correction value.
  /// </summary>
  public static float TimingCorrection = 0;

  public static float SystemDelay;

  public static bool IsYoutubeMode()
  {
    // True exactly for the lane and difficulty pairs that Set4KeyEasy and Set4KeyHard produce.
    return TheGame.Lane == Lane.lane4
        && (TheGame.Difficulty == Difficulty.easy || TheGame.Difficulty == Difficulty.hard
    );
  }

  private static System.Action bck;
}
