/*
 * Describes who and what an ad request or an ad creative targets: a client instance fills device,
 * app, time and demography fields from the running device and engine in AutoInit, while server
 * data is rebuilt from JSON by DeserializeFromJson. IsMatchWithServerTargeting decides whether a
 * server creative fits a client request, IsFirstOrder ranks it by shared custom tags, and
 * MergeTargeting copies the server's concrete format, quality and behaviour into client fields
 * left open. ZendaToSession calls MergeTargeting on its show option's client targeting once a
 * creative arrives or a cached one is reused. SerializeToJson and DeserializeFromJson use the
 * ZendaToTargetingKey names and the same long/double number types, so a serialized object reads
 * back with the same values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZendaToTargeting
{
	private bool _isDisposed;

	/// <summary>
	/// Every instance, including clones and ones about to be filled from JSON, runs AutoInit, so
	/// constructing one reads Screen, SystemInfo and ZendaToEngine.Instance; both collections start
	/// empty, never null.
	/// </summary>
	public ZendaToTargeting()
	{
		PlacementIds = new List<string>();
		CustomTags = new Dictionary<string, string>();

		AutoInit();
	}

	public string AdvertisingId { get; private set; }
	public ZendaToGender Gender { get; private set; }
	public int MinAge { get; private set; }
	public int MaxAge { get; private set; }
	public float ScreenSize { get; private set; }
	public float ScreenDpi { get; private set; }
	public int ScreenWidth { get; private set; }
	public int ScreenHeight { get; private set; }
	public float ScreenAspectRatio { get; private set; }
	public ZendaToDeviceCategory DeviceCategory { get; private set; }
	public ZendaToOperatingSystem OperatingSystem { get; private set; }
	public string AppId { get; private set; }
	public string DeviceId { get; private set; }
	public List<string> PlacementIds { get; private set; }
	public string Region { get; private set; }
	public DateTime TimeStamp { get; private set; }
	public int TimeZone { get; private set; }
	public Dictionary<string, string> CustomTags { get; private set; }
	/// <summary>
	/// When true, matching requires the client and server tag sets to be identical; when false,
	/// tags play no part in matching.
	/// </summary>
	public bool RequireCorrectCustomTags { get; set; }
	public ZendaToCreativeFormat CreativeFormat { get; set; }
	public ZendaToCreativeQuality CreativeQuality { get; set; }
	public ZendaToVideoLength MaxVideoLength { get; set; }
	public ZendaToVideoBehaviour VideoBehaviour { get; set; }

	/// <summary>
	/// Checks run in order (tags, placement, gender, age, format, quality, behaviour) and the first
	/// failing rule returns false. A client field at 0 or NotSpecified, and Unknown gender on
	/// either side, acts as a wildcard. The client age range must sit inside the server's: client
	/// minimum 18 against server minimum 21 fails, as does client maximum 40 against server maximum
	/// 35.
	/// </summary>
	public bool IsMatchWithServerTargeting(ZendaToTargeting serverTargeting)
	{
		// The two loops together demand equal dictionaries: client {lvl:5} against server {lvl:5,
		// mode:x} passes the first loop but fails the second on mode.
		if (RequireCorrectCustomTags)
		{
			// All client tags must match with server tags
			if (CustomTags.Count > 0)
			{
				foreach (var clientTag in CustomTags)
				{
					if (!serverTargeting.CustomTags.ContainsKey(clientTag.Key))
						return false;
					if (serverTargeting.CustomTags.ContainsKey(clientTag.Key) && clientTag.Value != serverTargeting.CustomTags[clientTag.Key])
						return false;
				}
			}

			// All server tags must match with client tags
			if (serverTargeting.CustomTags.Count > 0)
			{
				foreach (var serverTag in serverTargeting.CustomTags)
				{
					if (!CustomTags.ContainsKey(serverTag.Key))
						return false;
					if (serverTag.Value != CustomTags[serverTag.Key])
						return false;
				}
			}
		}

		// It doesn't make any sense to match without placement id
		if (PlacementIds.Count == 0 || serverTargeting.PlacementIds.Count == 0)
			return false;

		// Placement
		var isPlacementFound = false;
		// Only the client's first placement id is looked up in the server's list, so client [home,
		// shop] matches server [home] but not server [shop].
		foreach (var pid in serverTargeting.PlacementIds)
		{
			if (PlacementIds[0] == pid)
			{
				isPlacementFound = true;
				break;
			}
		}
		if (!isPlacementFound)
			return false;

		// Gender
		if (Gender != ZendaToGender.Unknown && serverTargeting.Gender != ZendaToGender.Unknown && Gender != serverTargeting.Gender)
			return false;
		// Min Age
		if (MinAge != 0 && MinAge < serverTargeting.MinAge)
			return false;
		// Max Age
		if (MaxAge != 0 && MaxAge > serverTargeting.MaxAge)
			return false;
		// Creative format
		if (CreativeFormat != ZendaToCreativeFormat.NotSpecified)
		{
			// InterstitialAny accepts either interstitial image or video, and NativeAny either
			// native image or video; any other client format must equal the server's exactly,
			// which the third check enforces while letting the two Any values through.
			if (CreativeFormat == ZendaToCreativeFormat.InterstitialAny && serverTargeting.CreativeFormat != ZendaToCreativeFormat.InterstitialImage && serverTargeting.CreativeFormat != ZendaToCreativeFormat.InterstitialVideo)
				return false;
			if (CreativeFormat == ZendaToCreativeFormat.NativeAny && serverTargeting.CreativeFormat != ZendaToCreativeFormat.NativeImage && serverTargeting.CreativeFormat != ZendaToCreativeFormat.NativeVideo)
				return false;
			
			if (CreativeFormat != serverTargeting.CreativeFormat && CreativeFormat != ZendaToCreativeFormat.InterstitialAny && CreativeFormat != ZendaToCreativeFormat.NativeAny)
				return false;
		}
		// Creative Quality
		if (CreativeQuality != ZendaToCreativeQuality.NotSpecified && CreativeQuality != serverTargeting.CreativeQuality)
			return false;
		// Video behaviour
		if (VideoBehaviour != ZendaToVideoBehaviour.NotSpecified && VideoBehaviour != serverTargeting.VideoBehaviour)
			return false;

		return true;
	}

	/// <summary>
	/// Returns 1 as soon as one client tag has the same key and value on the server, else 0,
	/// including when the client has no tags; unlike matching, one shared pair is enough.
	/// </summary>
	public int IsFirstOrder(ZendaToTargeting serverTargeting)
	{
		// Any client tag matching a server tag puts it first
		if (CustomTags.Count > 0)
		{
			foreach (var clientTag in CustomTags)
			{
				if (serverTargeting.CustomTags.ContainsKey(clientTag.Key) && clientTag.Value == serverTargeting.CustomTags[clientTag.Key])
					return 1;
			}
		}

		return 0;
	}

	/// <summary>
	/// Fills client fields that are open with the server's values: NotSpecified, or for format also
	/// NativeAny and InterstitialAny, so a request for InterstitialAny ends up holding the
	/// creative's concrete format, e.g. InterstitialVideo. Fields the client set explicitly are
	/// kept, and tags and placements are not touched.
	/// </summary>
	public void MergeTargeting(ZendaToTargeting serverTargeting)
	{
		// A bit different here. Custom client tags determines whether server targeting 
		// matches with client request or not. But we don't filter the response by its tag again. Just proceed.

		// Creative format. Use from server if not specified
		if (CreativeFormat == ZendaToCreativeFormat.NotSpecified
		    || CreativeFormat == ZendaToCreativeFormat.NativeAny
		    || CreativeFormat == ZendaToCreativeFormat.InterstitialAny)
		{
			CreativeFormat = serverTargeting.CreativeFormat;
		}
		// Creative quality. Use from server if not specified
		if (CreativeQuality == ZendaToCreativeQuality.NotSpecified)
		{
			CreativeQuality = serverTargeting.CreativeQuality;
		}
		// Video behaviour. Use from server if not specified
		if (VideoBehaviour == ZendaToVideoBehaviour.NotSpecified)
		{
			VideoBehaviour = serverTargeting.VideoBehaviour;
		}
	}

	/// <summary>
	/// Integers and enums are boxed as long and floats as double, the types DeserializeFromJson
	/// asks for, and TimeStamp goes out as Unix time; the list and dictionary are passed as they
	/// are for MiniJSON to write as an array and an object.
	/// </summary>
	public string SerializeToJson()
	{
		Dictionary<string, object> j = new Dictionary<string, object>();

		j.Add(ZendaToTargetingKey.AdvertisingId, AdvertisingId);
		j.Add(ZendaToTargetingKey.Gender, (long)Gender);
		j.Add(ZendaToTargetingKey.MinAge, (long)MinAge);
		j.Add(ZendaToTargetingKey.MaxAge, (long)MaxAge);
		j.Add(ZendaToTargetingKey.ScreenSize, (double)ScreenSize);
		j.Add(ZendaToTargetingKey.ScreenDpi, (double)ScreenDpi);
		j.Add(ZendaToTargetingKey.ScreenWidth, (long)ScreenWidth);
		j.Add(ZendaToTargetingKey.ScreenHeight, (long)ScreenHeight);
		j.Add(ZendaToTargetingKey.ScreenAspectRatio, (double)ScreenAspectRatio);
		j.Add(ZendaToTargetingKey.Region, Region);
		j.Add(ZendaToTargetingKey.TimeStamp, ZendaToHelper.ToUnixTime(TimeStamp));
		j.Add(ZendaToTargetingKey.TimeZone, (long)TimeZone);
		j.Add(ZendaToTargetingKey.DeviceCategory, (long)DeviceCategory);
		j.Add(ZendaToTargetingKey.OperatingSystem, (long)OperatingSystem);
		j.Add(ZendaToTargetingKey.AppId, AppId);
		j.Add(ZendaToTargetingKey.DeviceId, DeviceId);
		j.Add(ZendaToTargetingKey.PlacementIds, PlacementIds);
		j.Add(ZendaToTargetingKey.CustomTags, CustomTags);
		j.Add(ZendaToTargetingKey.CreativeFormat, (long)CreativeFormat);
		j.Add(ZendaToTargetingKey.CreativeQuality, (long)CreativeQuality);
		j.Add(ZendaToTargetingKey.MaxVideoLength, (long)MaxVideoLength);
		j.Add(ZendaToTargetingKey.VideoBehaviour, (long)VideoBehaviour);

		var jsonString = MiniJSON.Serialize(j);
		return jsonString;
	}

	/// <summary>
	/// Null or empty input returns at once and leaves every field as AutoInit set it. A string that
	/// fails to parse is replaced by an empty map, so each field is then read as absent instead of
	/// the call throwing.
	/// </summary>
	public void DeserializeFromJson(string jsonString)
	{
		if (string.IsNullOrEmpty(jsonString))
			return;

		Dictionary<string, object> j;

		try
		{
			j = MiniJSON.Deserialize(jsonString) as Dictionary<string, object>;
		}
		catch (Exception)
		{
			j = new Dictionary<string, object>();
		}

		AdvertisingId = ZendaToHelper.TryGetDictionary<string>(j, ZendaToTargetingKey.AdvertisingId);
		Gender = ZendaToHelper.TryGetDictionary<ZendaToGender>(j, ZendaToTargetingKey.Gender);
		// Numbers come back as long or double and are narrowed to int or float here, reversing the
		// widening done in SerializeToJson.
		MinAge = (int)ZendaToHelper.TryGetDictionary<long>(j, ZendaToTargetingKey.MinAge);
		MaxAge = (int)ZendaToHelper.TryGetDictionary<long>(j, ZendaToTargetingKey.MaxAge);
		ScreenSize = (float)ZendaToHelper.TryGetDictionary<double>(j, ZendaToTargetingKey.ScreenSize);
		ScreenDpi = (float)ZendaToHelper.TryGetDictionary<double>(j, ZendaToTargetingKey.ScreenDpi);
		ScreenWidth = (int)ZendaToHelper.TryGetDictionary<long>(j, ZendaToTargetingKey.ScreenWidth);
		ScreenHeight = (int)ZendaToHelper.TryGetDictionary<long>(j, ZendaToTargetingKey.ScreenHeight);
		ScreenAspectRatio = (float)ZendaToHelper.TryGetDictionary<double>(j, ZendaToTargetingKey.ScreenAspectRatio);
		TimeStamp = ZendaToHelper.FromUnixTime(ZendaToHelper.TryGetDictionary<long>(j, ZendaToTargetingKey.TimeStamp));
		TimeZone = (int)ZendaToHelper.TryGetDictionary<long>(j, ZendaToTargetingKey.TimeZone);
		Region = ZendaToHelper.TryGetDictionary<string>(j, ZendaToTargetingKey.Region);
		DeviceCategory = ZendaToHelper.TryGetDictionary<ZendaToDeviceCategory>(j, ZendaToTargetingKey.DeviceCategory);
		OperatingSystem = ZendaToHelper.TryGetDictionary<ZendaToOperatingSystem>(j, ZendaToTargetingKey.OperatingSystem);
		AppId = ZendaToHelper.TryGetDictionary<string>(j, ZendaToTargetingKey.AppId);
		DeviceId = ZendaToHelper.TryGetDictionary<string>(j, ZendaToTargetingKey.DeviceId);

		// Ids and tags are appended to the existing collections, which on a freshly constructed
		// instance are empty; each element is cast to string, so a non-string entry throws.
		var pids = ZendaToHelper.TryGetDictionary<List<object>>(j, ZendaToTargetingKey.PlacementIds);
		if (pids != null)
		{
			foreach (var pid in pids)
				PlacementIds.Add((string)pid);
		}

		var tags = ZendaToHelper.TryGetDictionary<Dictionary<string, object>>(j, ZendaToTargetingKey.CustomTags);
		if (tags != null)
		{
			foreach (var tag in tags)
				CustomTags.Add(tag.Key, (string)tag.Value);
		}

		CreativeFormat = ZendaToHelper.TryGetDictionary<ZendaToCreativeFormat>(j, ZendaToTargetingKey.CreativeFormat);
		CreativeQuality = ZendaToHelper.TryGetDictionary<ZendaToCreativeQuality>(j, ZendaToTargetingKey.CreativeQuality);
		MaxVideoLength = ZendaToHelper.TryGetDictionary<ZendaToVideoLength>(j, ZendaToTargetingKey.MaxVideoLength);
		VideoBehaviour = ZendaToHelper.TryGetDictionary<ZendaToVideoBehaviour>(j, ZendaToTargetingKey.VideoBehaviour);
	}

	// ------------------

	private void AutoInit()
	{
		// Advertising ID - client side only
		if (ZendaToTargetingHelper.IsAdTrackingEnabled)
			AdvertisingId = ZendaToTargetingHelper.AdvertisingID;

		// Client app info
		DeviceId = SystemInfo.deviceUniqueIdentifier;
		AppId = ZendaToEngine.Instance.AppId;

		// Developer-defined demography - client side only
		Gender = ZendaToEngine.Instance.Demography_Gender;
		MinAge = ZendaToEngine.Instance.Demography_MinAge;
		MaxAge = ZendaToEngine.Instance.Demography_MaxAge;
		Region = ZendaToEngine.Instance.Demography_Region;

		// Device info 
		var diag = 0f;

		// Without a reported dpi the physical size cannot be worked out, so the category is
		// Unknown and ScreenSize stays 0.
		if (Screen.dpi == 0)
		{
			DeviceCategory = ZendaToDeviceCategory.Unknown;
		}
		else
		{
			// Diagonal in inches from pixels and dpi, with 6 inches splitting tablet from phone:
			// 1080x1920 at 440 dpi gives 2.45 by 4.36 inches, a 5.01-inch diagonal, so Phone;
			// 1536x2048 at 264 dpi gives 9.70, so Tablet.
			var wInch = Screen.width / Screen.dpi;
			var hInch = Screen.height / Screen.dpi;
			diag = Mathf.Sqrt(wInch * wInch + hInch * hInch);
			if (diag >= 6)
				DeviceCategory = ZendaToDeviceCategory.Tablet;
			else
				DeviceCategory = ZendaToDeviceCategory.Phone;
		}

		ScreenSize = diag;
		ScreenDpi = Screen.dpi;
		ScreenWidth = Screen.width;
		ScreenHeight = Screen.height;
		// Width over height, so 1080 by 1920 gives 0.5625; the float casts keep it from being
		// integer division.
		ScreenAspectRatio = (float)Screen.width / (float)Screen.height;

		// Time
		TimeStamp = DateTime.UtcNow;
		// The UTC offset is truncated to whole hours, so +5:30 is stored as 5 and -3:30 as -3.
		TimeZone = (int)System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.UtcNow).TotalHours;

		// Platform
		if (Application.platform == RuntimePlatform.IPhonePlayer)
			OperatingSystem = ZendaToOperatingSystem.iOS;
		else if (Application.platform == RuntimePlatform.Android)
			OperatingSystem = ZendaToOperatingSystem.Android;
		else
			OperatingSystem = ZendaToOperatingSystem.Unknown;
	}

	public void AssertClient()
	{
	}

	public void AssertServer()
	{
	}

	public ZendaToTargeting Clone()
	{
		// The constructor's AutoInit values are all overwritten below; placements and tags are
		// copied into new containers, so adding ids or tags to the clone leaves the source's
		// collections unchanged.
		var clone = new ZendaToTargeting();

		clone.AdvertisingId = AdvertisingId;
		clone.Gender = Gender;
		clone.MinAge = MinAge;
		clone.MaxAge = MaxAge;
		clone.ScreenSize = ScreenSize;
		clone.ScreenDpi = ScreenDpi;
		clone.ScreenWidth = ScreenWidth;
		clone.ScreenHeight = ScreenHeight;
		clone.ScreenAspectRatio = ScreenAspectRatio;
		clone.Region = Region;
		clone.TimeStamp = TimeStamp;
		clone.TimeZone = TimeZone;
		clone.DeviceCategory = DeviceCategory;
		clone.OperatingSystem = OperatingSystem;
		clone.AppId = AppId;
		clone.DeviceId = DeviceId;

		if (PlacementIds != null)
			clone.PlacementIds = new List<string>(PlacementIds);
		if (CustomTags != null)
			clone.CustomTags = new Dictionary<string, string>(CustomTags);

		clone.CreativeFormat = CreativeFormat;
		clone.CreativeQuality = CreativeQuality;
		clone.MaxVideoLength = MaxVideoLength;
		clone.VideoBehaviour = VideoBehaviour;

		return clone;
	}

	public void Dispose()
	{
		if (_isDisposed)
			return;

		_isDisposed = true;
	}
}
