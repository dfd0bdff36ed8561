/*
 * Decides whether a product currently counts as one of three promotions: a single free song chosen
 * by id (FSD), a free song of the week (FSW) and a weekly sale (WLS). Optional flags let each
 * check skip its week, limit or ownership test. Product dates and quotas come from ProductsTable,
 * free plays from AccountPlaysTable and ownership from InventoryTable.
 */
using System;

public static class Promotions
{
	public const DayOfWeek FSWDayOfWeek = DayOfWeek.Monday;
	public const DayOfWeek WLSDayOfWeek = DayOfWeek.Wednesday;

	public static string FSDId { get; set; }
	/// <summary>
	/// Starts at 1, and the setter turns 0 or negative values into 1, so the limit is always at
	/// least 1.
	/// </summary>
	static int _fsdLimit = 1;
	public static int FSDLimit
	{
		get
		{
			return _fsdLimit;
		}
		set
		{
			_fsdLimit = value;
			if (_fsdLimit <= 0)
				_fsdLimit = 1;
		}
	}

	public static bool IsFSD (string productId, bool ignoreLimit = false, bool ignoreInventory = false)
	{
		if (FSDId != productId)
			return false;
		
		if (!ignoreInventory && InventoryTable.Instance.HasProduct (productId))
			return false;
		
		if (!ignoreLimit && ReachedFSDLimit)
			return false;
		
		return true;
	}

	public static int FSDPlayCount
	{
		// Counts "FreePlay" plays of the current FSDId. For example, with the default limit of 1,
		// a single play reaches the limit.
		get{ return AccountPlaysTable.Instance.GetPlayCount (FSDId, "FreePlay"); }
	}

	public static bool ReachedFSDLimit
	{
		get { return FSDPlayCount >= FSDLimit; }
	}

	public static bool IsFSW (string productId, bool ignoreWeek = false, bool ignoreLimit = false, bool ignoreInventory = false)
	{
		var date = ProductsTable.Instance.FreeSongOfTheWeekDate (productId);
		if (string.IsNullOrEmpty (date))
			return false;

		// DateTimeLib reduces both the product's date and the current time to a week string
		// anchored on FSWDayOfWeek. Equal strings mean the product's week is the current one.
		var isDisplayWeek = DateTimeLib.RecentDayOfWeekStringOf (date, FSWDayOfWeek) == DateTimeLib.RecentDayOfWeekString (FSWDayOfWeek);
		if (!ignoreWeek && !isDisplayWeek)
			return false;

		if (!ignoreInventory && InventoryTable.Instance.HasProduct(productId))
			return false;

		if (!ignoreLimit && ReachedFSWLimit (productId))
			return false;

		return true;
	}

	public static string GetFSWWeek (string productId)
	{
		var date = ProductsTable.Instance.FreeSongOfTheWeekDate (productId);
		if (string.IsNullOrEmpty (date))
			return null;
		
		return DateTimeLib.RecentDayOfWeekStringOf (date, FSWDayOfWeek);
	}

	/// <summary>
	/// The weekly free-song limit counts as reached when ProductsTable reports a free quota left of
	/// 0 or less.
	/// </summary>
	public static bool ReachedFSWLimit (string productId)
	{
		return ProductsTable.Instance.GetFreeQuotaLeft (productId) <= 0;
	}

	public static bool IsWLS (string productId, bool ignoreWeek = false, bool ignoreInventory = false)
	{
		var date = ProductsTable.Instance.WeeklySaleWeekDate (productId);
		if (string.IsNullOrEmpty (date))
			return false;

		var isDisplayWeek = DateTimeLib.RecentDayOfWeekStringOf (date, WLSDayOfWeek) == DateTimeLib.RecentDayOfWeekString (WLSDayOfWeek);
		if (!ignoreWeek && !isDisplayWeek)
			return false;

		if (!ignoreInventory && InventoryTable.Instance.HasProduct (productId))
			return false;

		return true;
	}
}
