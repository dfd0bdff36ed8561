/*
 * Fills a DailyLogInCheckInResponse from the check-in reply's JSON. It builds a DailyLogInRecord
 * from the two weekly dictionaries, copies the date, week and currency fields onto that record,
 * updates the local currency amount and reads the optional VIP time.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyLogInCheckInResponse : ResponseBase
{
#region ================ DATA ================
	public DailyLogInRecord dailyLogInRecord;
	public bool? isJustCheckedInToday;
	public string date;
	public long? vipTimeRemain;
#endregion

#region ================ METHOD ================
	protected override void CustomParse()
	{
		Dictionary<string,object> _thisWeekLoginReward = ParseJsonResult ("thisWeekLoginRewards");
		// A missing dictionary becomes an empty one, so the record still builds, with seven
		// default slots.
		if(_thisWeekLoginReward == null)
		{
			_thisWeekLoginReward = new Dictionary<string,object>();
		}
		Dictionary<string,object> _thisWeekAccountLogIns = ParseJsonResult ("thisWeekAccountLogIns");
		if(_thisWeekAccountLogIns == null)
		{
			_thisWeekAccountLogIns = new Dictionary<string,object>();
		}
		dailyLogInRecord = new DailyLogInRecord(_thisWeekLoginReward, _thisWeekAccountLogIns);

		isJustCheckedInToday = ParseBooleanResult("isJustCheckedInToday");
		// A missing or null flag counts as not just checked in.
		dailyLogInRecord.isJustCheckedIn = isJustCheckedInToday != null && isJustCheckedInToday.Value;

		date = ParseStringResult("date");
		dailyLogInRecord.recordDate = date;

		dailyLogInRecord.weekIndex = ParseIntResult("weekIndex");
		dailyLogInRecord.startdate = ParseStringResult("startdate");
		dailyLogInRecord.enddate = ParseStringResult("enddate");

		dailyLogInRecord.modifyCurrencyType = ParseStringResult("modifyCurrencyType");
		dailyLogInRecord.modifyCurrencyValue = ParseIntResult("modifyCurrencyValue", 0);
		dailyLogInRecord.modifyCurrencyBalance = ParseIntResult("modifyCurrencyBalance", 0);
		// The balance is applied only when it is above zero. A missing value parses to 0 and
		// leaves the local amount unchanged.
		if(dailyLogInRecord.modifyCurrencyBalance > 0)
		{
			CurrencyHelper.SetCurrentAmount(dailyLogInRecord.modifyCurrencyType, dailyLogInRecord.modifyCurrencyBalance);
		}

		// vipTimeRemain stays null unless the key exists, and the check-in callback relies on that
		// null to skip the VIP expiry update.
		if(json != null && json.ContainsKey("timeRemain"))
		{
			vipTimeRemain = ParseLongResult("timeRemain", 0);
		}
	}
#endregion
}
