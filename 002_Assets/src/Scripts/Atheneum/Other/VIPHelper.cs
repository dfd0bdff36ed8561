using UnityEngine;

// Text of a VIP duration given in hours: whole days from 24 hours on, else hours.
public static class VIPHelper
{
	public static string ToVIPTimeString(this int hours)
	{
		if (hours >= 24)
		{
			int days = hours / 24;
			return days + " " + (days == 1 ? Locale.Strings.vip_day : Locale.Strings.vip_days);
		}
		return hours + " " + (hours == 1 ? Locale.Strings.vip_hour : Locale.Strings.vip_hours);
	}

	public static string ToVIPTimeString(this float hours)
	{
		return ToVIPTimeString(Mathf.CeilToInt(hours));
	}
}
