/*
 * Short JSON field names that ZendaToTargeting writes in SerializeToJson and reads in
 * DeserializeFromJson; renaming one means JSON written under the old name is no longer read back
 * into that field.
 */
using System;

public class ZendaToTargetingKey
{
	public const string AdvertisingId = "aid";
	public const string Gender = "g";
	public const string MinAge = "mna";
	public const string MaxAge = "mxa";
	public const string ScreenSize = "size";
	public const string ScreenDpi = "dpi";
	public const string ScreenWidth = "width";
	public const string ScreenHeight = "height";
	public const string ScreenAspectRatio = "ratio";
	public const string Region = "rg";
	public const string TimeStamp = "ts";
	public const string TimeZone = "tz";
	public const string DeviceCategory = "cat";
	public const string OperatingSystem = "os";
	public const string AppId = "appid";
	public const string DeviceId = "did";
	/// <summary>
	/// pids holds an array of strings and tags an object of string values.
	/// </summary>
	public const string PlacementIds = "pids";
	public const string CustomTags = "tags";
	public const string CreativeFormat = "cf";
	public const string CreativeQuality = "cq";
	public const string MaxVideoLength = "mvl";
	public const string VideoBehaviour = "vb";
}
