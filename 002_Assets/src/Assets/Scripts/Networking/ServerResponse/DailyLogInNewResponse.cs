/*
 * CustomParse reads the JSON body into DailyLoginNewMeta with JsonUtility, builds a
 * DailyLogInNewRecord from it, and copies the check-in flag, day, board and currency-change
 * fields. An optional timeRemain key fills vipTimeRemain. A positive balance is written to the
 * currency named by modifyCurrencyType, and every currency widget is then resynced. The two
 * serializable classes mirror the JSON, so their field names must match its keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailyLogInNewResponse : ResponseBase
{
    public DailyLogInNewRecord dailyLogInRecord;
    public bool? isJustCheckedInToday;
    public String date;

    public long? vipTimeRemain;

    public DailyLogInNewResponse() : base() { }

    protected override void CustomParse()
    {
        //parse Meta
        var meta = JsonUtility.FromJson<DailyLoginNewMeta>(jsonString);

        dailyLogInRecord = new DailyLogInNewRecord(meta);
        isJustCheckedInToday = meta.isJustCheckedInToday;
        // JsonUtility leaves a missing bool as false, so this flag is false unless the server sent
        // true.
        dailyLogInRecord.isJustCheckedIn = isJustCheckedInToday != null && (bool)isJustCheckedInToday;

        date = meta.date;
        dailyLogInRecord.recordDate = meta.dayIndex;
        dailyLogInRecord.boardIndex = meta.boardIndex;

        if (json != null && json.ContainsKey("timeRemain"))
        {
            vipTimeRemain = ParseLongResult("timeRemain", 0);
        }

        //process modify currency
        dailyLogInRecord.modifyCurrencyType = meta.modifyCurrencyType;
        // Only a positive balance is stored, so a balance of zero or less leaves the local amount
        // unchanged.
        dailyLogInRecord.modifyCurrencyValue = meta.modifyCurrencyValue;
        dailyLogInRecord.modifyCurrencyBalance = meta.modifyCurrencyBalance;
        if (dailyLogInRecord.modifyCurrencyBalance > 0)
        {
            CurrencyHelper.SetCurrentAmount(
                dailyLogInRecord.modifyCurrencyType, dailyLogInRecord.modifyCurrencyBalance);

            CurrencyWidget.SyncAllWidgets();
            CurrencyAmount.SyncAllWidgets();
        }
    }
}

[System.Serializable]
public class DailyLoginNewMeta
{
    public bool isJustCheckedInToday;
    public String boardIndex;
    /// <summary>
    /// GetDayIndex turns this text into the day number.
    /// </summary>
    public String dayIndex; // i.e 01, 02, 03, ........ 29, 30, 31
    public List<DailyLoginRewardNewMeta> rewards;

    public bool ok;
    public String date;
    // modify value.
    public String modifyCurrencyType;
    public int modifyCurrencyValue;
    public int modifyCurrencyBalance;
}

[System.Serializable]
public class DailyLoginRewardNewMeta
{
    public String Index; //i.e : 01, 02, 03, ........ 29, 30, 31  
    public String Type; // non-compressed ConversionAttributeString.
    public String Value; //Number
}
