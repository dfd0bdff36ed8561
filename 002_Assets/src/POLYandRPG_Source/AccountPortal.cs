/*
 * Keeps the signed-in account's profile, currency and pass data in PlayerPrefSettings under fixed
 * keys. Every getter reads the stored value and every setter writes it, so nothing is cached here.
 * Currency amounts are stored under each ConversionAttribute's AttributeString, while the
 * temporary currency biases are static auto-properties kept only in memory. The Facebook birthday
 * and gender text are turned into typed views, and Reset clears these values.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public static class AccountPortal
{
    #region Account

    /// <summary>
    /// the UID is unique for each account
    /// </summary>
    const string AccountId = "accountid";
    
    /// <summary>
    /// the UID is unique for each account
    /// </summary>
    const string ConnectFacebookId = "connectedfacebookid";
	
	const string Username = "username";

    const string DisplayName = "displayname";

    #region Exp

    const string Exp = "exp";
    #endregion

    #region Passes
    const string Passes = "passes";

    const string PassDailyLimit = "passdailylimit";
    #endregion

    #region FacebookProp
    const string FacebookBirthday = "facebookbirthday";

    const string FacebookGender = "facebookgender";

    const string FacebookMinAge = "facebookminage";

    const string FacebookMaxAge = "facebookmaxage";
    #endregion FacebookProp
    #endregion 

    /// <summary>
    /// Pushes the stored account ID, Facebook gender text and Facebook ID to MeldaniaAnalytics.
    /// </summary>
    public static void UpdateMeldaniaAnalyticsUserInfo()
    {
        MeldaniaAnalytics.SetUserId(CurrentAccountID);
        MeldaniaAnalytics.SetUserGender(CurrentAccountFacebookGender);
        MeldaniaAnalytics.SetUserFacebookId(CurrentAccountConnectedFacebookID);
    }

	#region Account

    /// <summary>
    /// Account UID
    /// </summary>    
    public static string CurrentAccountID
    {
		get { return PlayerPrefSettings.WrapGetString(AccountId, ApplicationHelper.SubApplicationUniqueID ); }
		set { PlayerPrefSettings.WrapSetString(AccountId, value); }
    }
	
	public static string CurrentAccountUsername
	{
        get { return PlayerPrefSettings.WrapGetString(Username, null); }
        set { PlayerPrefSettings.WrapSetString(Username, value); }
    }
	
	public static string CurrentAccountDisplayName
	{
        get { return PlayerPrefSettings.WrapGetString(AccountPortal.DisplayName, null); }
        set { PlayerPrefSettings.WrapSetString(AccountPortal.DisplayName, value); }
    }

    /// <summary>
    /// Account connect Facebook UID
    /// </summary>
    public static string CurrentAccountConnectedFacebookID
    {
		get { return PlayerPrefSettings.WrapGetString(ConnectFacebookId, null); }
		set { PlayerPrefSettings.WrapSetString(ConnectFacebookId, value); }
    }

	public static bool HasFacebookID
	{
		// HasCurrentAccountID tests whether the account key exists, not what CurrentAccountID
		// returns. So this is false until an account ID has been stored, even when a Facebook ID
		// is stored.
		get { return HasCurrentAccountID && !string.IsNullOrEmpty(CurrentAccountConnectedFacebookID); }
	}

	public static string CurrentAccountFacebookBirthday
	{
		get{ return PlayerPrefSettings.WrapGetString(FacebookBirthday, null); }
		set{ PlayerPrefSettings.WrapSetString(FacebookBirthday, value); }
	}

	public static string CurrentAccountFacebookMinAge
	{
		get{ return PlayerPrefSettings.WrapGetString(FacebookMinAge, null); }
		set{ PlayerPrefSettings.WrapSetString(FacebookMinAge, value); }
	}
	
	public static string CurrentAccountFacebookMaxAge
	{
		get{ return PlayerPrefSettings.WrapGetString(FacebookMaxAge, null); }
		set{ PlayerPrefSettings.WrapSetString(FacebookMaxAge, value); }
	}

	public static DateTime? CurrentAccountFacebookBirthdayDateTime
	{
		get
		{
			// Needs a two-digit month, a two-digit day and a four-digit year separated by slashes,
			// read in invariant culture. Any other shape, or empty text, gives null.
			string data = CurrentAccountFacebookBirthday;
			if (string.IsNullOrEmpty(data))
				return null;

			string format = "MM/dd/yyyy";
			DateTime result;
			if (DateTime.TryParseExact(data, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out result))
				return result;;
			
			return null;
		}
	}

	public static int? CurrentAccountFacebookAge
	{
		get
		{
			DateTime? birthday = CurrentAccountFacebookBirthdayDateTime;
			if (birthday != null)
			{
				DateTime dob = (DateTime) birthday;
				DateTime now = DateTimeLib.ThapsterTime;
				// Counts whole years: the year difference, minus one when this year's birthday
				// month and day are not yet reached. For example, born on day 15 of month 3 and
				// now on day 14 of month 3 thirty years later gives 30 - 1 = 29. With no parseable
				// birthday the result is null.
				int age = now.Year - dob.Year;
				if (now.Month < dob.Month || (now.Month == dob.Month && now.Day < dob.Day))
					age--;
				return age;
			}
			
			return null;
		}
	}

	public static string CurrentAccountFacebookGender
	{
		get{ return PlayerPrefSettings.WrapGetString(FacebookGender, null); }
		set{ PlayerPrefSettings.WrapSetString(FacebookGender, value); }
	}

	public static UserGender CurrentAccountFacebookGenderEnum
	{
		get
		{
			string gender = CurrentAccountFacebookGender;
			if (!string.IsNullOrEmpty(gender))
			{
				// The text is upper-cased first, so "male" or "Female" in any case maps to Male or
				// Female through the m/f codes. Any other text, or null or empty text, gives
				// Unknown.
				string data = gender.ToUpper();
				if (data == "MALE")
					data = "m";
				else if (data == "FEMALE")
					data = "f";
				
				if (data == "m")
					return UserGender.Male;
				else if (data == "f")
					return UserGender.Female;
			}
			
			return UserGender.Unknown;
		}
	}
	#endregion
	
	#region Currency Handling
	public static int GetCurrencyAmountOwned(ConversionAttribute conversionAttribute)
	{
		// An invalid attribute reads as 0, and SetCurrencyAmountOwned ignores writes for it.
		if (!conversionAttribute.IsValid) return 0;
		return PlayerPrefSettings.GetInt(conversionAttribute.AttributeString, 0);
	}
	
	public static void SetCurrencyAmountOwned(ConversionAttribute conversionAttribute, int value, bool save = true)
	{
		if (!conversionAttribute.IsValid) return;
		PlayerPrefSettings.SetInt(conversionAttribute.AttributeString, value, save);
	}
	
	public static int CurrentAccountThapPoint
	{
		// A ConversionAttribute is built from the key on each access.
		get{ return GetCurrencyAmountOwned(ConversionAttribute.From(ConversionKey.ThapPoint)); }
		set{ SetCurrencyAmountOwned(ConversionAttribute.From(ConversionKey.ThapPoint), value); }
	}
	
	public static int CurrentAccountThapCoin
	{
		get{ return GetCurrencyAmountOwned(ConversionAttribute.From(ConversionKey.ThapCoin)); }
		set{ SetCurrencyAmountOwned(ConversionAttribute.From(ConversionKey.ThapCoin), value); }
	}
	
	public static int CurrentAccountTmTicket
	{
		get{ return GetCurrencyAmountOwned(ConversionAttribute.From(ConversionKey.TmTicket)); }
		set{ SetCurrencyAmountOwned(ConversionAttribute.From(ConversionKey.TmTicket), value); }
	}
	
	public static void ResetAllCurrencyBias()
	{
		CurrentAccountThapPointTempBias = 0;
		CurrentAccountThapCoinTempBias = 0;
		CurrentAccountTmTicketTempBias = 0;
	}
	
	/// <summary>
	/// Keys other than the three listed fall through the switch and change nothing.
	/// </summary>
	public static void AddCurrencyBias(ConversionKey conversionKey, int amount)
	{
		switch(conversionKey)
		{
		case ConversionKey.ThapPoint:
			CurrentAccountThapPointTempBias += amount;
			break;
		case ConversionKey.ThapCoin:
			CurrentAccountThapCoinTempBias += amount;
			break;
		case ConversionKey.TmTicket:
			CurrentAccountTmTicketTempBias += amount;
			break;
		}
	}
		
	/// <summary>
	/// These are plain static properties, not stored in prefs. They start at 0 in each process run
	/// and are zeroed by Reset and ResetAllCurrencyBias.
	/// </summary>
	public static int CurrentAccountThapPointTempBias{ get; set; }
	public static int CurrentAccountThapCoinTempBias{ get; set; }
	public static int CurrentAccountTmTicketTempBias{ get; set; }
    #endregion
    
    #region Exp
    public static int CurrentAccountExp
	{
		get { return PlayerPrefSettings.WrapGetPositiveInt(Exp, 0); }
		set { PlayerPrefSettings.WrapSetPositiveInt(Exp, value); }
    }
    
    public static int CurrentAccountLevel
	{
        get { return ExpCalculator.GetCurrentLevel(CurrentAccountExp); }
    }
    #endregion Exp

    #region Passes
    public static string CurrentAccountPassesString
	{
        get { return PlayerPrefSettings.WrapGetString(Passes, null); }
        set { PlayerPrefSettings.WrapSetString(Passes, value); }
    }
		
	/// <summary>
	/// Stored as one comma-joined string: "gold,silver" reads back as [gold, silver], and empty or
	/// missing text reads as null rather than an empty list. Setting an empty list stores empty
	/// text, so it also reads back as null.
	/// </summary>
	public static List<string> CurrentAccountPasses
	{
		get
		{
			string pass = CurrentAccountPassesString;
			if (string.IsNullOrEmpty(pass))
				return null;
			
			return new List<string>(pass.Split(','));
		}
		set
		{
			if (value == null)
			{
				CurrentAccountPassesString = null;
			}
			else
			{
				string combined = string.Empty;
				foreach(string p in value)
				{
					// The test is on the text built so far, so empty leading entries add no
					// separator; for example, ["", x] stores "x".
					if (combined == string.Empty)
						combined += p;
					else
						combined = combined + "," + p;
				}
				CurrentAccountPassesString = combined;
			}
		}
	}

    public static int CurrentAccountPassDailyLimit
	{
        get { return PlayerPrefSettings.WrapGetPositiveInt(PassDailyLimit, 0); }
        set { PlayerPrefSettings.WrapSetPositiveInt(PassDailyLimit, value); }
    }

    #endregion Passes

    public static bool CurrentAccountBetaUnlocked
	{
		get {return false;}
        set {}
    }

	public static void Reset()
	{
		CurrentAccountID = null;
		CurrentAccountUsername = null;
		CurrentAccountDisplayName = null;
		CurrentAccountConnectedFacebookID = null;
		CurrentAccountFacebookBirthday = null;
		CurrentAccountFacebookGender = null;
		CurrentAccountFacebookMinAge = null;
		CurrentAccountFacebookMaxAge = null;

		CurrentAccountExp = 0;
		CurrentAccountPasses = null;
		CurrentAccountPassDailyLimit = 0;
        CurrentAccountBetaUnlocked = false;
        
        // Currency amounts are removed by deleting every pref whose key starts with a
        // ConversionKey name, skipping the name None.
        string[] currencyKeys = System.Enum.GetNames(typeof(ConversionKey));
        for(int i = 0; i < currencyKeys.Length; i++)
        {
            if (currencyKeys[i] == "None")
                continue;
            
            PlayerPrefSettings.DeleteKeysWithPrefix(currencyKeys[i]);
        }
		
		CurrentAccountThapPointTempBias = 0;
		CurrentAccountThapCoinTempBias = 0;
		CurrentAccountTmTicketTempBias = 0;
    }

	public static bool HasCurrentAccountID
	{
		get{ return PlayerPrefSettings.HasKey(AccountId); }
	}
}
