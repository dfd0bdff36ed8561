/*
 * Holds one week of daily-login data as two seven-slot arrays: the rewards offered per check-in
 * count, and the rewards the account actually received. The constructor reads both from flat
 * dictionaries whose keys combine a prefix, a 0-based slot index and a field name; after that the
 * query methods only read the arrays. A static Cache keeps one record for other code, and
 * ClearCache also clears DailyLogInNewRecord.Cache. A check-in slot counts as used when its type
 * parsed to a key other than None.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class DailyLogInRecord
{
#region ================ STATIC ================
	public static DailyLogInRecord Cache;
	public static void ClearCache()
	{
		DailyLogInRecord.Cache = null;
		DailyLogInNewRecord.Cache = null;
	}
#endregion

#region ================ JSON Response ================
	private Dictionary<string, object> _thisWeekLoginRewards;
	private Dictionary<string, object> _thisWeekAccountLogIns;
#endregion

#region ================ FIELD ================
	public string recordDate;
	public bool isJustCheckedIn;
	public int? weekIndex;
	public string startdate;
	public string enddate;
	public string modifyCurrencyType;
	public int modifyCurrencyValue;
	public int modifyCurrencyBalance;
#endregion

#region ================ DATA ================
	// readonly cache
	private DailyLoginRewardMeta[] thisWeekLoginRewards;
	private DailyLoginCheckInMeta[] thisWeekAccountLogIns;

	public DailyLogInRecord(Dictionary<string,object> _thisWeekLoginRewards, Dictionary<string,object> _thisWeekAccountLogIns)
	{
		this._thisWeekLoginRewards = _thisWeekLoginRewards;
		this._thisWeekAccountLogIns = _thisWeekAccountLogIns;

		// The slots are structs held in arrays, so the assignments below write straight into each
		// element. Indexes 0 to 6 are assumed throughout this class.
		thisWeekLoginRewards = new DailyLoginRewardMeta[7];
		thisWeekAccountLogIns = new DailyLoginCheckInMeta[7];

		// Counts how many slots follow the one checked in today. For example, if today's check-in
		// is in slot 3, slots 0 to 3 get 0 and slots 4, 5 and 6 get 1, 2 and 3, because the flag
		// is set only after the current slot is stored.
		int daysAwayFromRecentCheckIn = 0;
		bool isCheckedIn = false;
		for(int i = 0; i < 7; i ++)
		{
			if(isCheckedIn)
			{
				daysAwayFromRecentCheckIn++;
			}

			ConversionAttribute.TryParse(GetRewardType(i, false), out thisWeekLoginRewards[i].conversionAttribute);
			thisWeekLoginRewards[i].value = GetRewardValue(i, false);
			thisWeekLoginRewards[i].expectedDateIndex = GetDateIndex(i, false);
			thisWeekLoginRewards[i].expectedDate = GetDate(i, false);

			ConversionAttribute.TryParse(GetRewardType(i, true), out thisWeekAccountLogIns[i].conversionAttribute);
			thisWeekAccountLogIns[i].value = GetRewardValue(i, true);
			thisWeekAccountLogIns[i].account_checkInDateIndex = GetDateIndex(i, true);
			thisWeekAccountLogIns[i].account_checkInDate = GetDate(i, true);
			thisWeekAccountLogIns[i].daysAwayFromRecentCheckIn = daysAwayFromRecentCheckIn;

			if(thisWeekAccountLogIns[i].isTodayCheckIn)
			{
				isCheckedIn = true;
			}
		}
	}
	#endregion

	#region ================ METHOD ================
	public override string ToString()
	{
		StringBuilder builder = new StringBuilder();
		builder.AppendLine("This Week Rewards");
		for(int i = 0; i < 7; i ++)
		{
			builder.AppendLine("CheckIn Count " + (i + 1) + " : " + thisWeekLoginRewards[i].FullTypeString + " = " + thisWeekLoginRewards[i].value);
		}
		builder.AppendLine("Obtained Rewards");
		for(int i = 0; i < 7; i ++)
		{
			if(thisWeekAccountLogIns[i].account_isCheckedIn)
			{
				builder.AppendLine("Day " + (i + 1) + " (" + thisWeekAccountLogIns[i].account_checkInDate + ") : " + thisWeekAccountLogIns[i].FullTypeString + " = " + thisWeekAccountLogIns[i].value);
			}
		}
		return builder.ToString();
	}

	/// <summary>
	/// Counts used slots anywhere in the week, not only a leading run. A slot whose type was
	/// missing or did not parse is not counted.
	/// </summary>
	public int CountCheckIns()
	{
		int checkInCount = 0;
		for(int i = 0; i < 7; i ++)
		{
			if(GetCheckInMeta(i).account_isCheckedIn)
			{
				checkInCount++;
			}
		}
		return checkInCount;
	}

	public DailyLoginRewardMeta GetRewardMeta(int checkInCount)
	{
		// Returns a copy of the struct, so changes to it do not reach the record. An index outside
		// 0 to 6 throws.
		return thisWeekLoginRewards[checkInCount];
	}

	public DailyLoginCheckInMeta GetCheckInMeta(int checkInCount)
	{
		return thisWeekAccountLogIns[checkInCount];
	}

	/// <summary>
	/// Assumes the used slots run from slot 0 without gaps. With no check-ins the index is -1 and
	/// the array access throws.
	/// </summary>
	public DailyLoginCheckInMeta GetRecentCheckIn()
	{
		return GetCheckInMeta(CountCheckIns() - 1);
	}

	public int TodayDateIndex
	{
		get
		{
			return GetDayIndex(recordDate);
		}
	}

	/// <summary>
	/// Returns the 0-based slot whose expected date equals the string, or -1 if none does. A null
	/// date matches the first slot whose expected date is also null.
	/// </summary>
	public int GetDayIndex(string dateString)
	{
		for(int i = 0; i < 7; i ++)
		{
			if(thisWeekLoginRewards[i].expectedDate == dateString)
			{
				return i;
			}
		}
		return -1;
	}

	private string GetRewardType(int checkInIndex, bool isAccountCheckInRecord)
	{
		object _value = null;
		if(isAccountCheckInRecord)
		{
			// Keys follow prefix, slot, underscore, field. For example, slot 2 reads S2_Type here
			// and C2_Type for the offered rewards.
			_thisWeekAccountLogIns.TryGetValue(("S" + checkInIndex + "_" + "Type"), out _value);
		}
		else
		{
			_thisWeekLoginRewards.TryGetValue(("C" + checkInIndex + "_" + "Type"), out _value);
		}
		// A non-string value makes this cast throw InvalidCastException.
		return _value == null ? null : (string)_value;
	}

	private int GetRewardValue(int checkInIndex, bool isAccountCheckInRecord)
	{
		object _value = null;
		if(isAccountCheckInRecord)
		{
			_thisWeekAccountLogIns.TryGetValue(("S" + checkInIndex + "_" + "Value"), out _value);
		}
		else
		{
			_thisWeekLoginRewards.TryGetValue(("C" + checkInIndex + "_" + "Value"), out _value);
		}
		// Only values boxed as long are read. Any other type, or a missing key, gives 0.
		return (_value == null || !(_value is long) ? 0 : (int)((long)_value));
	}

	private string GetDate(int checkInIndex, bool isAccountCheckInRecord)
	{
		object _value = null;
		if(isAccountCheckInRecord)
		{
			_thisWeekAccountLogIns.TryGetValue(("S" + checkInIndex + "_" + "Date"), out _value);
		}
		else
		{
			_thisWeekLoginRewards.TryGetValue(("C" + checkInIndex + "_" + "Date"), out _value);
		}
		return _value == null ? null : (string)_value;
	}

	private int GetDateIndex(int checkInIndex, bool isAccountCheckInRecord)
	{
		object _value = null;
		if(isAccountCheckInRecord)
		{
			_thisWeekAccountLogIns.TryGetValue(("S" + checkInIndex + "_" + "DateIndex"), out _value);
		}
		else
		{
			_thisWeekLoginRewards.TryGetValue(("C" + checkInIndex + "_" + "DateIndex"), out _value);
		}
		return (_value == null || !(_value is long) ? 0 : (int)((long)_value));
	}
	#endregion
}

public struct DailyLoginRewardMeta
{
	public ConversionAttribute conversionAttribute;
	public int value;
	public string expectedDate;
	public int expectedDateIndex;

	public string FullTypeString
	{
		get
		{
			return conversionAttribute.AttributeString;
		}
	}
}

public struct DailyLoginCheckInMeta
{
	public ConversionAttribute conversionAttribute;
	public int value;
	public string account_checkInDate;
	public int account_checkInDateIndex;
	public int daysAwayFromRecentCheckIn;

	public bool isTodayCheckIn
	{
		get
		{
			// Compares against the client's current date string on every read, so the result
			// follows that string as it changes.
			return account_checkInDate == DateTimeLib.ThapsterDateString;
		}
	}

	public bool account_isCheckedIn
	{
		get
		{
			// Slots whose type was missing or unparsable hold ConversionKey.None and count as not
			// checked in.
			return !(conversionAttribute.conversionKey == ConversionKey.None);
		}
	}

	public string FullTypeString
	{
		get
		{
			return conversionAttribute.AttributeString;
		}
	}
}
