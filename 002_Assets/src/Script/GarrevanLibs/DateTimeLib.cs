using System;
using System.Diagnostics;
using System.Globalization;

// The game's clock: the server's time (set at each sync, then run on by a pause-proof timer) and its string forms.
// The game's day (Thapster time) is the server's UTC day; dates are "yyyyMMdd", times of day "HHmm".
public static class DateTimeLib {
    const string DateFormat = "yyyyMMdd";
    const string HourMinuteFormat = "HHmm";
    const string DateTimeFormat = "yyyyMMddHHmmss";

    static readonly Stopwatch clock = Stopwatch.StartNew();
    static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    static DateTime? serverTimeAtSync;
    static double clockAtSync;

    // Seconds since start, counted through pauses.
    public static float realtimeSinceStartup {
        get { return (float)clock.Elapsed.TotalSeconds; }
    }

    public static int ServerUnixTime {
        get { return (int)ToUnixTime(ServerDateTime); }
        set {
            serverTimeAtSync = UnixEpoch.AddSeconds(value);
            clockAtSync = clock.Elapsed.TotalSeconds;
        }
    }

    // The server's time in UTC; the device's clock until the first sync.
    public static DateTime ServerDateTime {
        get {
            if (serverTimeAtSync == null)
                return DateTime.UtcNow;
            return serverTimeAtSync.Value.AddSeconds(clock.Elapsed.TotalSeconds - clockAtSync);
        }
    }

    public static DateTime ThapsterTime {
        get { return ServerDateTime; }
    }

    public static string ServerDateString {
        get { return ServerDateTime.ToString(DateFormat, CultureInfo.InvariantCulture); }
    }

    public static string ThapsterDateString {
        get { return ThapsterTime.ToString(DateFormat, CultureInfo.InvariantCulture); }
    }

    public static string ThapsterDateTimeString {
        get { return ToDateTimeString(ThapsterTime); }
    }

    public static string ThapsterHourMinuteString {
        get { return ThapsterTime.ToString(HourMinuteFormat, CultureInfo.InvariantCulture); }
    }

    public static string LocalDateTimeString {
        get { return ToDateTimeString(DateTime.Now); }
    }

    public static string UniveralDateTimeString {
        get { return ToDateTimeString(DateTime.UtcNow); }
    }

    public static string ToDateTimeString(DateTime dateTime) {
        return dateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
    }

    public static long ToUnixTime(DateTime dateTime) {
        return (long)(dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
    }

    public static bool TryParseDateString(string dateString, out DateTime date) {
        return DateTime.TryParseExact(dateString, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
    }

    public static bool TryParseHourMinuteString(string hourMinuteString, out DateTime time) {
        return DateTime.TryParseExact(hourMinuteString, HourMinuteFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
    }

    // The date of the last given weekday on or before today (Thapster time), e.g. the week a weekly offer belongs to.
    public static string RecentDayOfWeekString(DayOfWeek dayOfWeek) {
        return RecentDayOfWeekStringOf(ThapsterDateString, dayOfWeek);
    }

    public static string RecentDayOfWeekStringOf(string dateString, DayOfWeek dayOfWeek) {
        DateTime date;
        if (!TryParseDateString(dateString, out date))
            return null;
        date = date.AddDays(-(((int)date.DayOfWeek - (int)dayOfWeek + 7) % 7));
        return date.ToString(DateFormat, CultureInfo.InvariantCulture);
    }

    // "3 day", "5 hour", "12 minute" for a time left of at most maxDays, else null.
    public static string GetTimeSpanString(TimeSpan timeSpan, int maxDays) {
        if (timeSpan <= TimeSpan.Zero || timeSpan.TotalDays > maxDays)
            return null;
        if (timeSpan.TotalDays >= 1)
            return (int)timeSpan.TotalDays + " " + Locale.Strings.day;
        if (timeSpan.TotalHours >= 1)
            return (int)timeSpan.TotalHours + " " + Locale.Strings.hour;
        return Math.Max(1, (int)timeSpan.TotalMinutes) + " " + Locale.Strings.minute;
    }
}
