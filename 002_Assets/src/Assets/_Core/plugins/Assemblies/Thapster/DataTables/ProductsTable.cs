/*
 * Answers questions about products (playable levels and skins) by reading string attributes from
 * one shared table, with each answer built from one or more attribute lookups keyed by product id.
 * Most checks compare an attribute with "Yes" or parse it as an integer, falling back to 0, 1,
 * null or false when it is missing or malformed. On Android, status, price and message attributes
 * can be redirected to "Android_"-prefixed copies per product. Date checks turn release and expiry
 * strings into UTC instants and compare them with the server clock. Visibility, pricing and
 * free-play answers also consult inventory ownership, play counts, promotions, VIP state and the
 * active app region. Skin favorites are kept as player-preference keys, and several methods add or
 * delete them as a side effect.
 */
using System;
using System.Collections.Generic;

using File = System.IO.File;
using UnityEngine;

public class ProductsTable : TableBase
{
	/// <summary>
	/// Upper bound on a skin ability's trigger count; GetSkinAbilities quits the application when a
	/// configured ability exceeds it.
	/// </summary>
	public static DerpInt maxability = 10;

	/// <summary>
	/// Shared instance, created and configured once by the static constructor; many members read
	/// the table through it rather than through this.
	/// </summary>
	public static ProductsTable Instance { get; private set; }

	static ProductsTable ()
	{
		Instance = new ProductsTable ();
		// Setup receives a server scan script, an MD5 hash of a cache name, the table name
		// "Products" and "ProductId", the attribute that other members read as each item's
		// identifier.
		Instance.Setup(
				ServerScripts.Core_GenericScan,
				EncodeHelper.Md5Hash("products.cache"),
				"Products",
				"ProductId",
				null
				);
	}

	public ProductsTable ()
	{
	}

	public DdbItem GetProduct(string productId)
	{
		return ddbTable.GetItem (productId);
	}

	public string GetAttribute (string productId, string attribute)
	{
		DdbItem item = GetProduct (productId);
		if(item == null)
			return null;
		return item.GetAttribute (attribute);
	}

	/// <summary>
	/// A missing product yields 0 whatever defaultValue is; only an existing product passes
	/// defaultValue on to the item's own parse.
	/// </summary>
	public int GetAttributeInt (string productId, string attribute, int defaultValue = 0)
	{
		var item = GetProduct (productId);
		if(item == null)
			return 0;
		return item.GetAttributeInt (attribute, defaultValue);
	}

	/// <summary>
	/// Falls back in three steps, each using the message prefix: for attribute "InGameMessage" in
	/// French, it tries InGameMessage_FR, then InGameMessage_EN, then plain InGameMessage. An empty
	/// value counts as missing except at the last step, which may return empty or null.
	/// </summary>
	public string GetLocalizedAttribute(string productId, string attribute)
	{
		string result;

		result = GetAttribute (productId, GetPlatformOverrideMessagePrefix(productId) + attribute + "_" + LocaleSetting.ActiveLanguage);
		if(!string.IsNullOrEmpty(result))
			return result;

		result = GetAttribute (productId, GetPlatformOverrideMessagePrefix(productId) + attribute + "_EN");
		if(!string.IsNullOrEmpty(result))
			return result;

		result = GetAttribute (productId, GetPlatformOverrideMessagePrefix(productId) + attribute);
		return result;
	}

	public bool HasAttribute (string productId, string attribute)
	{
		return !string.IsNullOrEmpty (GetAttribute (productId, attribute));
	}

	/// <summary>
	/// Reads "Level_" plus the lane/difficulty key as the star rating; a missing or non-numeric
	/// value gives 1. This overload also logs its inputs and the raw value.
	/// </summary>
	public int GetStars(string productId, Lane keys, Difficulty difficulty)
	{
		Debug.Log ("GameMode " + TheGame.GameMode);
		Debug.Log ("productId " + productId);
		Debug.Log ("keys " + keys);
		Debug.Log ("difficulty " + difficulty);
		string diffStr = ProductsTable.Instance.GetAttribute (productId, "Level_" + GameModeKeys.GetModeDiffcultyString (keys, difficulty));
		Debug.Log ("diffStr " + diffStr);
		int stars;
		if (!int.TryParse (diffStr, out stars))
			stars = 1;
		return stars;
	}

	/// <summary>
	/// Same lookup as the Lane overload, keyed by an int lane count and without logging.
	/// </summary>
	public int GetStars(string productId, int keys, Difficulty difficulty)
	{
		string diffStr = ProductsTable.Instance.GetAttribute (productId, "Level_" + GameModeKeys.GetModeDiffcultyString (keys, difficulty));
		int stars;
		if (!int.TryParse (diffStr, out stars))
			stars = 1;
		return stars;
	}

    /// <summary>
    /// Makes two passes over the table: the first counts products visible in the given mode, the
    /// second returns the visible product at a random position among them. With no visible products
    /// the random index is 0, nothing matches, and the result is null.
    /// </summary>
    public string GetRandomProductId(bool isThapsterMode, bool ignoreSuspendOrExpired = false)
	{
		int totalVisibleProducts = 0;
		foreach (var item in Instance.ddbTable.Items) {
			string productId = item.GetAttribute ("ProductId");
			if (Instance.IsVisible (isThapsterMode, productId, false, ignoreSuspendOrExpired))
				totalVisibleProducts++;
		}
		
		// Reseeds Unity's shared generator from the low 32 bits of the current tick count, which
		// also changes the sequence for every other caller of UnityEngine.Random.
		UnityEngine.Random.seed = (int)DateTime.Now.Ticks;
		
		int randIndex = UnityEngine.Random.Range (0, totalVisibleProducts);
		
		string randomSong = null;
		int songIndex = 0;
		foreach (var item in Instance.ddbTable.Items) {
			string productId = item.GetAttribute ("ProductId");
			if (Instance.IsVisible (isThapsterMode, productId, false, ignoreSuspendOrExpired))
			{
				if (songIndex == randIndex)
				{
					randomSong = productId;
					break;
				}
				songIndex++;
			}
		}
		
		return randomSong;
	}

	/// <summary>
	/// Counts level products visible in standard mode, including suspension and expiry checks.
	/// </summary>
	public int TotalVisibleProducts
	{
		get
		{
			int totalVisibleProducts = 0;
			foreach (var item in Instance.ddbTable.Items) {
				string productId = item.GetAttribute ("ProductId");
				if (Instance.IsVisible (productId))
					totalVisibleProducts++;
			}
			return totalVisibleProducts;
		}
	}

	/// <summary>
	/// Counts products that are both visible in the given mode and owned in the inventory.
	/// </summary>
	public int CountMyAlbum(bool isThapsterMode)
	{
		int totalVisibleProducts = 0;
		foreach (var item in Instance.ddbTable.Items) {
			string productId = item.GetAttribute ("ProductId");
			if (!Instance.IsVisible (isThapsterMode, productId, false, false))
				continue;
			
			if (InventoryTable.Instance.HasProduct(productId))
				totalVisibleProducts++;
		}
		return totalVisibleProducts;
	}

	public bool ProductExist(string productId)
	{	
		return (Instance.GetProduct(productId) != null);	
	}

	/// <summary>
	/// Returns skins the player has marked as favorite and can use, taken from visible, released
	/// skins. Favorites whose skin is outside the active app region, or which are unowned, non-free
	/// VIP skins while VIP is inactive, are deleted from preferences instead.
	/// </summary>
	public List<DdbItem> GetFavoriteSkin()
	{
		List<DdbItem> favSkins = new List<DdbItem> ();
		foreach (DdbItem skinItem in GetSkinProducts (false, true, false, true)) {
			string productId = skinItem.GetHashKey ();
			
			if(skinItem.GetAttribute("ProductType") == "Skin" )
			{
				// A favorite is a player-preference key "Skin_Fav_" plus the product id; its
				// presence with a non-empty first key marks the skin as favored.
				string[] keys = PlayerPrefSettings.GetKeysWithPrefix("Skin_Fav_" + productId );
				if(keys != null && keys.Length > 0 && !string.IsNullOrEmpty(keys[0]))
				{
					string activeAppRegionId = AppRegionMeta.Active.appRegionId;
					if(!string.IsNullOrEmpty(activeAppRegionId))
					{
						List<string> appRegionIds = new List<string>(skinItem.GetAttributes("TargetAppRegions"));
						// An empty target list means every region; a non-empty list without the
						// active region drops the skin and clears its favorite.
						if(appRegionIds.Count > 0 && !appRegionIds.Contains(activeAppRegionId))
						{
							PlayerPrefSettings.DeleteKeysWithPrefix("Skin_Fav_" + productId );
							continue;
						}
					}

					bool isVipActive = VIPManagerInstance.Instance.IsActive();
					
					// Owned skins and free skins (including VIP-only free ones) are returned even
					// when VIP is inactive; the following check prunes only unowned, non-free VIP
					// skins.
					if(InventoryTable.Instance.HasProduct(productId) || IsFreeSkin(productId) || IsFreeSkinForVIPOnly(productId))
					{
						favSkins.Add(skinItem);
					}

					if(!InventoryTable.Instance.HasProduct(productId) && !IsFreeSkin(productId) && IsVIP(productId) && !isVipActive)
					{
						PlayerPrefSettings.DeleteKeysWithPrefix("Skin_Fav_" + productId );
					}
				}
			}
		}
		
		return favSkins;
	}

	/// <summary>
	/// Filters every skin product by the requested flags. On the first call, before
	/// "Skin_LoadDefaultFavorite" is set, it also clears all skin favorites and marks each default
	/// skin as favorite, then sets that flag once at least one skin was seen, so the seeding runs
	/// only once.
	/// </summary>
	public List<DdbItem> GetSkinProducts(bool purchasableOnly = false, bool visibleOnly = true, bool isUsableOnly = false, bool isReleasedOnly = true)
	{
		List<DdbItem> skins = new List<DdbItem>();
		bool loadDefaultFlag = false;
		if(!PlayerPrefSettings.WrapGetBool("Skin_LoadDefaultFavorite", false))
			PlayerPrefSettings.DeleteKeysWithPrefix("Skin_Fav_");
		foreach (DdbItem item in ProductsTable.Instance.ddbTable.Items) {
			if( item.GetAttribute("ProductType") == "Skin" )
			{
				if(!PlayerPrefSettings.WrapGetBool("Skin_LoadDefaultFavorite", false))
				{
					// Any skin seen during the first call sets the flag, not only default skins.
					loadDefaultFlag = true;
					if(IsDefaultSkin(item.GetHashKey()))
					{
						loadDefaultFlag = true;
						// Seeding happens before the filters below, so a default skin becomes a
						// favorite even when it is filtered out of the returned list.
						PlayerPrefSettings.WrapSetBool("Skin_Fav_" + item.GetHashKey(), true);
					}
				}

				if(visibleOnly && !IsSkinVisible(item.GetHashKey()))
					continue;
				if(purchasableOnly && !IsSkinValidToBuy(item.GetHashKey()))
					continue;
				if(isUsableOnly && !IsSkinValidToUse(item.GetHashKey()))
					continue;
				if(isReleasedOnly && !IsReleased(item.GetHashKey()))
					continue;
				skins.Add(item);
			}
		}
		if(loadDefaultFlag)
		{
			PlayerPrefSettings.WrapSetBool("Skin_LoadDefaultFavorite", true);
		}
		
		return skins;
	}

	public string GetProductType (string productId)
	{
		return GetAttribute (productId, "ProductType");
	}

	public bool IsLevelProduct(string productId)
	{
		return GetProductType(productId) == "Level";
	}

	public bool IsSkinProduct(string productId)
	{
		return GetProductType(productId) == "Skin";
	}

	/// <summary>
	/// Missing or non-numeric "VIPExpire" gives 0, which GetVIPExpireDateTimeUTC treats as no
	/// expiry.
	/// </summary>
	public int GetVIPAutoExpireDays(string productId)
	{
		string daysStr = GetAttribute(productId, "VIPExpire");
		if(string.IsNullOrEmpty(daysStr))
			return 0;

		int days = 0;
		int.TryParse(daysStr, out days);
		return days;
	}

	/// <summary>
	/// A product is VIP when its "VIP" attribute is "Yes" and the server time has not passed
	/// release date plus VIPExpire days; without a release date or day count, VIP never lapses.
	/// </summary>
	public bool IsVIP(string productId)
	{
		bool baseOK = GetAttribute(productId, "VIP") == "Yes";
		if(!baseOK)
			return false;

		DateTime? dtUtc = Instance.GetVIPExpireDateTimeUTC(productId);
		if(!dtUtc.HasValue)
			return true;

		if(DateTimeLib.ServerDateTime.CompareTo(dtUtc.Value) > 0)
			return false;

		return true;
	}

	/// <summary>
	/// Checks in order: skin type, standard Online flag, suspension and expiry (unless skipped, and
	/// ownership can clear both), at least one way to obtain it (free, ThapCoin or ThapPoint), then
	/// app region. The item lookup below cannot be null because the skin-type check already found
	/// the product.
	/// </summary>
	public bool IsSkinVisible(string skinProductId, bool ignoreInventory = false, bool ignoreSuspendOrExpired = false)
	{
		if(!IsSkinProduct(skinProductId))
			return false;
		if(!IsOnline(skinProductId))
			return false;

		if(!ignoreSuspendOrExpired)
		{
			if(IsSuspended(skinProductId, ignoreInventory))
				return false;
			if(IsExpired(skinProductId, ignoreInventory))
				return false;
		}

		if(!IsFreeSkin(skinProductId) && !IsTCPurchasableSkin(skinProductId) && !IsTPPurchasableSkin(skinProductId))
			return false;

		string activeAppRegionId = AppRegionMeta.Active.appRegionId;
		if(!string.IsNullOrEmpty(activeAppRegionId))
		{
			DdbItem item = GetProduct(skinProductId);
			List<string> appRegionIds = new List<string>(item.GetAttributes("TargetAppRegions"));
			if(appRegionIds.Count > 0 && !appRegionIds.Contains(activeAppRegionId))
			{
				// A region mismatch also deletes the skin's favorite key, so this visibility query
				// changes preferences.
				PlayerPrefSettings.DeleteKeysWithPrefix("Skin_Fav_" + item.GetHashKey() );
				return false;								
			}
		}

		return true;					
	}

	public PreGameItemMeta[] GetSkinAbilities(string skinId)
	{
		return GetSkinAbilities(skinId, TheGame.GamePlayMode);
	}

	/// <summary>
	/// Always checks AntiMiss, and then AutoPerfect in Standard mode or AutoMarvelous in Thapster
	/// mode. Any ability whose trigger count exceeds maxability quits the application and returns
	/// null instead of a list.
	/// </summary>
	public PreGameItemMeta[] GetSkinAbilities(string skinId, GamePlayMode mode)
	{
		List<PreGameItemMeta> abis = new List<PreGameItemMeta>();

		PreGameItemMeta? item = GetSkinAbility (skinId, ConversionKey.AntiMiss);
		if(item != null)
		{
			if(item.Value.triggers.Value > maxability.Value)
			{
				Application.Quit();
				return null;
			}
			abis.Add(item.Value);
		}

		if(mode == GamePlayMode.Standard)
		{
			PreGameItemMeta? item2 = GetSkinAbility (skinId, ConversionKey.AutoPerfect);
			if(item2 != null)
			{
				if(item2.Value.triggers.Value > maxability.Value)
				{
					Application.Quit();
					return null;
				}
				abis.Add(item2.Value);
			}
		}
		else if(mode == GamePlayMode.Thapster)
		{
			PreGameItemMeta? item2 = GetSkinAbility (skinId, ConversionKey.AutoMarvelous);
			if(item2 != null)
			{
				if(item2.Value.triggers.Value > maxability.Value)
				{
					Application.Quit();
					return null;
				}
				abis.Add(item2.Value);
			}
		}

		return abis.ToArray();
	}

	/// <summary>
	/// Returns 1 for missing or non-skin products and when "Rarity" is absent.
	/// </summary>
	public int GetSkinRarity(string skinId)
	{
		DdbItem item = GetProduct(skinId);
		if(item == null)
			return 1;
		
		if( !IsSkinProduct(skinId))
			return 1;
		
		return item.GetAttributeInt("Rarity", 1);
	}

	/// <summary>
	/// Reads "Ability_" plus the enum name, such as Ability_AntiMiss; only a positive integer
	/// yields an item, whose item and purchase conversions both carry that count, with one unit
	/// bought. Zero, negative or unparseable values give null.
	/// </summary>
	public PreGameItemMeta? GetSkinAbility(string skinId, ConversionKey conversionKey)
	{
		string abiVal = GetAttribute (skinId, "Ability_" + conversionKey);
		int abiNum;
		if(int.TryParse(abiVal, out abiNum) && abiNum > 0)
		{
			var pgim = new PreGameItemMeta();
			pgim.itemConversion = ConversionAttribute.From(conversionKey, abiNum);
			pgim.buyConversion.Output = ConversionAttribute.From(conversionKey, abiNum);
			pgim.buyConversion.OutputValue = 1;
			return pgim;
		}
		return null;
	}

	public bool IsDefaultSkin(string skinId)
	{
		return GetAttribute(skinId, "IsDefaultSkin") == "Yes";
	}

	/// <summary>
	/// Lists default skins in the active region. Unlike IsSkinVisible, this does not skip the
	/// region check when no region is active, so a skin with a target list is left out then.
	/// </summary>
	public string[] GetDefaultSkins()
	{
		List<string> list = new List<string>();
		foreach(DdbItem item in ddbTable.Items)
		if(IsSkinProduct(item.GetHashKey()) && IsDefaultSkin(item.GetHashKey()))
		{
			List<string> appRegionIds = new List<string>(item.GetAttributes("TargetAppRegions"));
			if(appRegionIds.Count > 0 && !appRegionIds.Contains(AppRegionMeta.Active.appRegionId))
				continue;

			list.Add(item.GetHashKey());
		}
		return list.ToArray();
	}

	public bool IsVisible(string productId)
	{
		return IsVisible(false, productId);
	}

	/// <summary>
	/// Only level products can be visible. Thapster mode needs TM_Online plus the suspension and
	/// Thapster-expiry checks. Standard mode needs Online, the same suspension and expiry checks,
	/// an arcade affordability check, and membership in the active song pool. A suspended product
	/// stays visible when it has a retargeting app configured.
	/// </summary>
	public bool IsVisible(bool isThapsterMode, string productId, bool ignoreInventory = false, bool ignoreSuspendOrExpired = false)
	{
		if(!IsLevelProduct(productId))
			return false;

		string targetingId, targetingName;

		if(isThapsterMode)
		{
			if(!IsThapsterModeOnline(productId))
				return false;

			if(!ignoreSuspendOrExpired)
			{
				if(IsSuspended(productId, ignoreInventory) && !GetRequireTargeting(productId, out targetingId, out targetingName))
					return false;
				if(IsExpired(true, productId, ignoreInventory))
					return false;
			}

			return true;
		}
		else
		{
			if(!IsOnline(productId))
				return false;
			
			if(!ignoreSuspendOrExpired)
			{
				if(IsSuspended(productId, ignoreInventory) && !GetRequireTargeting(productId, out targetingId, out targetingName))
					return false;
				if(IsExpired(productId, ignoreInventory))
					return false;
			}

			// When the next play would be arcade, the product is hidden only if shopping is
			// disabled, ThapCoin is not allowed, and the free limit has not been reached.
			string nextPlayMode = PlayRequest.PredictPlayMode(productId);
			if(nextPlayMode == "Arcade" || nextPlayMode == "DcArcade")
			{
				if(!ClientSettings.IsShoppingEnabled && !Instance.IsAllowThapCoin(productId) && !AccountPlaysTable.Instance.ReachedFreeLimit(productId))
				{
					return false;
				}
			}

			string activeSongPoolId = AppRegionMeta.Active.songPoolId;
			if(!string.IsNullOrEmpty(activeSongPoolId))
			{
				DdbItem item = GetProduct(productId);
				// Same rule as app regions: an empty TargetSongPoolIds list matches every pool.
				List<string> ids = new List<string>(item.GetAttributes("TargetSongPoolIds"));
				if(ids.Count > 0 && !ids.Contains(activeSongPoolId))
				{
					return false;								
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Depends only on the mode: false for Thapster mode, true otherwise, whatever the product.
	/// </summary>
	public bool IsValidToPlay(bool isThapsterMode, string productId)
	{
		if(isThapsterMode)
			return false;

		return true;
	}

	public bool IsReleased(string productId)
	{
		return IsReleased(false, productId);
	}

	/// <summary>
	/// A missing or unparseable release date means not released. The server time must be strictly
	/// after the release instant.
	/// </summary>
	public bool IsReleased(bool isThapsterMode, string productId)
	{
		DateTime? dtUtc = GetReleaseDateTimeUTC(productId, isThapsterMode);
		if(!dtUtc.HasValue)
			return false;

		return DateTimeLib.ServerDateTime.CompareTo( dtUtc ) > 0;
	}

	[ObsoleteAttribute]
	bool IsReleased(string releaseDate, string productId)
	{
		if(string.IsNullOrEmpty(releaseDate))
			return false;

		var now = DateTimeLib.ThapsterDateString;
		if(now.CompareTo(releaseDate) > 0)
		{
			return true;
		}
		else if(now.CompareTo(releaseDate) == 0)
		{
			string releaseTime = GetReleaseTime(productId);
			if(string.IsNullOrEmpty(releaseTime) || releaseTime.Length != 4 )
				return true;
			return DateTimeLib.ThapsterHourMinuteString.CompareTo(releaseTime) >= 0;
		}
		else
		{
			return false;
		}
	}

	public bool IsExpired(string productId, bool ignoreInventory = false)
	{
		return IsExpired(false, productId, ignoreInventory);
	}

	/// <summary>
	/// Owned products never expire unless ignoreInventory is set, and a missing or unparseable
	/// expiry date means not expired.
	/// </summary>
	public bool IsExpired(bool isThapsterMode, string productId, bool ignoreInventory = false)
	{
		if(!ignoreInventory && InventoryTable.Instance.HasProduct(productId) ) 
		{
			return false;
		}

		DateTime? dtUtc = GetExpireDateTimeUTC(productId, isThapsterMode);
		if(!dtUtc.HasValue)
			return false;

		return DateTimeLib.ServerDateTime.CompareTo( dtUtc ) > 0;
	}

	[ObsoleteAttribute]
	bool IsExpired(string expireDate, string productId)
	{
		if(string.IsNullOrEmpty(expireDate))
			return false;

		var now = DateTimeLib.ThapsterDateString;
		return now.CompareTo(expireDate) >= 1;
	}

	public bool IsComingSoon(string productId)
	{
		return IsOnline(productId) && !IsReleased(productId);
	}

	public bool IsComingSoon(bool isThapsterMode, string productId)
	{
		return IsOnline(isThapsterMode, productId) && !IsReleased(isThapsterMode, productId);
	}

	/// <summary>
	/// True when the product is online in both modes, not yet released in standard mode, but
	/// already released in Thapster mode.
	/// </summary>
	public bool IsThapsterModeEarlyAccess(string productId)
	{
		return IsOnline(productId) && IsThapsterModeOnline(productId) && IsComingSoon(false, productId) && IsReleased(true, productId);
	}

	public bool IsNew(string productId)
	{
		return IsNew(false, productId);
	}

	public bool IsNew(bool isThapsterMode, string productId)
	{
		string releaseDate = isThapsterMode ? GetThapsterModeReleaseDate(productId) : GetReleaseDate(productId);
		return IsNew(releaseDate, productId);
	}

	/// <summary>
	/// Counts days from release to today: skins stay new for up to 30 days, other products up to
	/// 14. For example, a level released 10 days ago gives 10 ≤ 14, so it is new. A future release
	/// gives a negative span, which also counts as new. Unparseable dates give false.
	/// </summary>
	bool IsNew(string releaseDate, string productId)
	{
		if(string.IsNullOrEmpty(releaseDate))
			return false;
		
		var now = DateTimeLib.ThapsterDateString;
		DateTime d1, d2;
		if(DateTimeLib.TryParseDateString(releaseDate, out d1) && DateTimeLib.TryParseDateString(now, out d2))
		{
			var ts = d2 - d1;
			if(IsSkinProduct(productId))
				return ts.TotalDays <= 30;
			else
				return ts.TotalDays <= 14;
		}
		return false;
	}

	public bool IsThapsterModeExclusive(string productId)
	{
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "TM_Exclusive") == "Yes";
	}

	public bool IsThapsterModeOnline(string productId)
	{
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "TM_Online") == "Yes"; 
	}

	public bool IsOnline (bool isThapsterMode, string productId)
	{
		if (isThapsterMode) {
			return GetAttribute (productId, GetPlatformOverrideStatusPrefix (productId) + "TM_Online") == "Yes"; 
		} else {
			return GetAttribute (productId, GetPlatformOverrideStatusPrefix (productId) + "Online") == "Yes"; 					
		}
	}

	public bool IsOnline(string productId)
	{
		return IsOnline (false, productId);
	}

	/// <summary>
	/// Owned products are never suspended unless ignoreInventory is set.
	/// </summary>
	public bool IsSuspended(string productId, bool ignoreInventory = false)
	{
		if(!ignoreInventory && InventoryTable.Instance.HasProduct(productId))
		{
			return false;
		}
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "Suspend") == "Yes"; 
	}

	public bool IsFeatured (bool isThapsterMode, string productId)
	{
		if(isThapsterMode)
			return GetAttribute (productId, GetPlatformOverrideStatusPrefix(productId) + "TM_Featured") == "Yes";
		else
			return GetAttribute (productId, GetPlatformOverrideStatusPrefix(productId) + "Featured") == "Yes";
	}

	public bool IsRequireLike(string productId)
	{
		if (InventoryTable.Instance.HasProduct(productId)) {
			return false;
		}
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "RequireLike") == "Yes"; 
	}

	/// <summary>
	/// The out values are always assigned, starting as empty strings. The result is true only when
	/// Retargeting is "Yes" and the Android retargeting app id is non-empty.
	/// </summary>
	public bool GetRequireTargeting(string productId, out string targetingId, out string targetingName)
	{
		targetingId = string.Empty;
		targetingName = string.Empty;
		if(GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "Retargeting") == "Yes")
		{
			targetingId = GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "RetargetAppId_Android");
			targetingName = GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "RetargetAppName");
			return !string.IsNullOrEmpty(targetingId); 
		}
		return false;
	}

	public bool IsRequireFacebook(string productId)
	{
		if (InventoryTable.Instance.HasProduct(productId)) {
			return false;
		}
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "RequireFacebook") == "Yes"; 
	}

	public bool IsCustomRequireLike(string productId)
	{
		if (InventoryTable.Instance.HasProduct(productId)) {
			return false;
		}
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "CustomRequireLike") == "Yes"; 
	}

	public string CustomRequireLikeFacebookId(string productId)
	{
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "CustomRequireLikeFacebookId"); 
	}

	public string CustomRequireLikeFacebookName(string productId)
	{
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "CustomRequireLikeFacebookName"); 
	}

	public bool IsRequireReview(string productId)
	{
		if (InventoryTable.Instance.HasProduct(productId)) {
			return false;
		}
		
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "RequireReview") == "Yes"; 
	}

	/// <summary>
	/// The Thapster prefix goes inside the platform prefix, for example "Android_TM_TopOrder".
	/// Missing or non-numeric values give null.
	/// </summary>
	public int? GetTopOrder(bool isThapsterMode, string productId)
	{
		string attr = "TopOrder";
		if (isThapsterMode) 
			attr = "TM_" + attr;
		attr = GetPlatformOverrideStatusPrefix(productId) + attr;

		string valStr = GetAttribute(productId, attr);
		int valInt;
		if(!string.IsNullOrEmpty(valStr) && int.TryParse(valStr, out valInt))
		{
			return valInt;
		}
		return null;
	}

	public int? GetFeaturedTopOrder(string productId)
	{
		DdbItem item = GetProduct(productId);
		if(item == null)
			return null;
		return item.GetAttributeIntNullable(GetPlatformOverrideStatusPrefix(productId) + "FeaturedTopOrder");
	}

	/// <summary>
	/// Builds midnight UTC on the parsed release date, then adds the hour and minute of ReleaseTime
	/// if it parses; 18:30 turns the date at 00:00 into the date at 18:30 UTC. The time is always
	/// read from the standard ReleaseTime, even in Thapster mode.
	/// </summary>
	public DateTime? GetReleaseDateTimeUTC(string productId, bool isThapsterMode = false)
	{
		string releaseDate = GetReleaseDate(isThapsterMode, productId);
		if(string.IsNullOrEmpty(releaseDate))
			return null;

		DateTime dt;
		if(!DateTimeLib.TryParseDateString(releaseDate, out dt))
			return null;

		DateTime dtUtc = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, DateTimeKind.Utc);

		string releaseTime = GetReleaseTime(productId);
		DateTime dtTime;
		if(!string.IsNullOrEmpty(releaseTime) && DateTimeLib.TryParseHourMinuteString(releaseTime, out dtTime) )
		{
			dtUtc = dtUtc.AddHours(dtTime.Hour);
			dtUtc = dtUtc.AddMinutes(dtTime.Minute);
		}

		return dtUtc;
	}
	/// <summary>
	/// Same construction as the release instant, using the mode's expiry date and the standard
	/// ExpireTime.
	/// </summary>
	public DateTime? GetExpireDateTimeUTC(string productId, bool isThapsterMode = false)
	{
		string expireDate = GetExpireDate(isThapsterMode, productId);
		if(string.IsNullOrEmpty(expireDate))
			return null;
		
		DateTime dt;
		if(!DateTimeLib.TryParseDateString(expireDate, out dt))
			return null;
		
		DateTime dtUtc = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, DateTimeKind.Utc);
		
		string releaseTime = GetExpireTime(productId);
		DateTime dtTime;
		if(!string.IsNullOrEmpty(releaseTime) && DateTimeLib.TryParseHourMinuteString(releaseTime, out dtTime) )
		{
			dtUtc = dtUtc.AddHours(dtTime.Hour);
			dtUtc = dtUtc.AddMinutes(dtTime.Minute);
		}
		
		return dtUtc;
	}
	/// <summary>
	/// Release instant plus VIPExpire days; for example, midnight UTC on the release date plus 30
	/// days. It is null when either part is missing.
	/// </summary>
	public DateTime? GetVIPExpireDateTimeUTC(string productId)
	{
		DateTime? dtUtc = GetReleaseDateTimeUTC(productId);
		if(!dtUtc.HasValue)
			return null;

		int days = GetVIPAutoExpireDays(productId);
		if(days == 0)
			return null;

		dtUtc = dtUtc.Value.AddDays(days);
		return dtUtc;
	}

	/// <summary>
	/// For Thapster-exclusive products, the standard release date is the Thapster one.
	/// </summary>
	public string GetReleaseDate(string productId)
	{
		if(IsThapsterModeExclusive(productId))
			return GetThapsterModeReleaseDate(productId);
		else
			return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "ReleaseDate");
	}
	public string GetReleaseTime(string productId)
	{
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "ReleaseTime");
	}
	public string GetExpireDate(string productId)
	{
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "ExpireDate");
	}
	public string GetExpireTime(string productId)
	{
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "ExpireTime");
	}
	public string GetReleaseDate(bool isThapsterMode, string productId)
	{
		if(isThapsterMode)
			return GetThapsterModeReleaseDate(productId);
		else
			return GetReleaseDate(productId);
	}
	
	public string GetExpireDate(bool isThapsterMode, string productId)
	{
		if(isThapsterMode)
			return GetThapsterModeExpireDate(productId);
		else
			return GetExpireDate(productId);
	}

	public string GetThapsterModeReleaseDate(string productId)
	{
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "TM_ReleaseDate");
	}
	public string GetThapsterModeExpireDate(string productId)
	{
		return GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "TM_ExpireDate");
	}

	public string GetMessage_InGame(string productId)
	{
		return GetLocalizedAttribute(productId, "InGameMessage");
	}

	public string GetMessage_SongInfo(string productId)
	{
		return GetLocalizedAttribute(productId, "SongInfoMessage");
	}

	public string GetMessage_ProductItem(string productId)
	{
		return GetLocalizedAttribute(productId, "ProductItemMessage");
	}

	public string GetMessage_Ending(string productId)
	{
		return GetLocalizedAttribute(productId, "EndingMessage");
	}

	/// <summary>
	/// Unlike GetLocalizedAttribute, this uses no platform prefix and no English step, falling back
	/// straight from the language-specific name to the plain one.
	/// </summary>
	public string GetDisplayName (string productId)
	{
		string result;
		result = GetAttribute (productId, "DisplayName_" + LocaleSetting.ActiveLanguage);
		if(!string.IsNullOrEmpty(result))
			return result;
		result = GetAttribute (productId, "DisplayName");
		return result;
	}

	public string GetName (string productId)
	{
		string result;
		result = GetAttribute (productId, "Name");
		return result;
	}

	public string GetDescription (string productId)
	{
		string result;
		result = GetAttribute (productId, "Description_" + LocaleSetting.ActiveLanguage);
		if(!string.IsNullOrEmpty(result))
			return result;
		result = GetAttribute (productId, "Description");
		return result;
	}

	public string GetLabelId (string productId)
	{
		return GetAttribute (productId, "LabelId");
	}

	public string GetArtistId (string productId)
	{
		return GetAttribute (productId, "ArtistId");
	}

	public string GetArtistName (string productId)
	{
		string artistId = GetArtistId (productId);
		return ArtistsTable.Instance.GetArtistName (artistId);
	}

	/// <summary>
	/// Only hard difficulty falls back to the generic MidiComposer attribute when the
	/// per-difficulty value is empty.
	/// </summary>
	public string GetLevelDesignerName (string productId, Difficulty difficulty)
	{
		string designer = Instance.GetAttribute(productId, "MidiComposer_" + difficulty.ToString());
		if (string.IsNullOrEmpty (designer) && difficulty == Difficulty.hard)
			designer = Instance.GetAttribute(productId, "MidiComposer");
		return designer;
	}

	public string GetArtistFanPage (string productId)
	{
		string artistId = GetArtistId (productId);
		return ArtistsTable.Instance.GetFacebookURL (artistId);
	}

	public string GetMusicLabelFanPage (string productId)
	{
		string labelId = GetLabelId (productId);
		return MusicLabelsTable.Instance.GetFacebookURL (labelId);
	}

	/// <summary>
	/// Lazily built map from YouTube id to product id, kept for the life of the process and never
	/// rebuilt.
	/// </summary>
	static Dictionary<string, string> YoutubeIdList;
	
	/// <summary>
	/// On first use, indexes every product with a YouTube id. When several share an id, it keeps
	/// the one with the fewest stars for the game's lane and difficulty at build time. Unknown ids
	/// give null.
	/// </summary>
	public string GetProductIdByYoutube (string YoutubeId)
	{
		if (YoutubeIdList == null) {		
			YoutubeIdList = new Dictionary<string, string>();
			foreach(DdbItem item in Instance.ddbTable.Items) {
				string ytId = item.GetAttribute ("YouTube");
				if(!string.IsNullOrEmpty(ytId)) {
					if(!YoutubeIdList.ContainsKey(ytId))
					{
						YoutubeIdList.Add(ytId, item.GetHashKey());
					}
					else if(GetStars (item.GetHashKey(), TheGame.Lane, TheGame.Difficulty) < GetStars (YoutubeIdList[ytId], TheGame.Lane, TheGame.Difficulty))
					{
						YoutubeIdList[ytId] = item.GetHashKey();
					}
				}
			}			
		}

		string result;
		YoutubeIdList.TryGetValue (YoutubeId, out result);
		return result;
	}

	public string GetYouTubeVideoId(string productId)
	{
		return GetAttribute(productId, "YouTube");
	}

	public bool IsYouTubeVideoLevel(string productId)
	{
		return !string.IsNullOrEmpty(GetBackgroundYouTubeVideoId(productId));
	}

	public string GetBackgroundYouTubeVideoId(string productId)
	{
		return GetAttribute(productId, "BackgroundVideoYoutubeId");
	}

	public bool GetBackgroundYouTubeVideoIs360(string productId)
	{
		return GetAttribute(productId, "BackgroundVideoYoutubeIs360") == "Yes";
	}

	public bool GetBackgroundYouTubeVideoIs3D(string productId)
	{
		return GetAttribute(productId, "BackgroundVideoYoutubeIs3D") == "Yes";
	}


	public string GetITunesURL(string productId)
	{
		return GetAttribute(productId, "iTunes");
	}

	public string GetLength(string productId)
	{
		return GetAttribute(productId, "Length");
	}

	public string GetBPM (string productId)
	{
		return GetAttribute (productId, "BPM");
	}

	public string GetTimingCorrection (string productId, bool isYoutubeVideo)
	{
		if(isYoutubeVideo)
			return GetTimingCorrectionYoutube(productId);
		else
			return GetAttribute (productId, "TimingCorrection");
	}

	public string GetTimingCorrectionYoutube (string productId)
	{
		return GetAttribute (productId, "TimingCorrectionYoutube");
	}

	/// <summary>
	/// Legacy data stores notes per difficulty only; otherwise the key combines lane and
	/// difficulty.
	/// </summary>
	public string GetSetNotes(string productId, Lane lane, Difficulty difficulty)
	{
		if(ThapsterConfig.Instance.isLegacyDatabaseData) {
			if(GameModeKeys.GetDefaultLane(difficulty) != lane) {
			}
			return GetAttribute(productId, "SetNotes_" + difficulty.ToString());
		}

		return GetAttribute(productId, "SetNotes_" + GameModeKeys.GetModeDiffcultyString(lane, difficulty));
	}

	public string GetPromotionStart(string productId)
	{
		return GetAttribute(productId, GetPlatformOverridePricePrefix(productId) + "PromotionStart");
	}

	public string GetPromotionEnd(string productId)
	{
		return GetAttribute(productId, GetPlatformOverridePricePrefix(productId) + "PromotionEnd");
	}

	public bool HasPromotionPeriod(string productId)
	{
		string promoStart = GetPromotionStart(productId);
		string promoEnd = GetPromotionEnd(productId);
		return !string.IsNullOrEmpty(promoStart) && !string.IsNullOrEmpty(promoEnd);
	}

	/// <summary>
	/// Today must fall between start and end, inclusive, compared as date strings. A missing bound
	/// is open, so a product with neither bound is always in range.
	/// </summary>
	public bool IsInPromotionPeriod(string productId)
	{
		bool inRange = true;

		string today = DateTimeLib.ThapsterDateString;
		string startDate = GetPromotionStart(productId);
		string endDate = GetPromotionEnd(productId);
		if(!string.IsNullOrEmpty(startDate) && today.CompareTo(startDate) < 0 )
			inRange = false;
		if(!string.IsNullOrEmpty(endDate) && today.CompareTo(endDate) > 0 )
			inRange = false;

		return inRange;
	}

	public string FreeSongOfTheWeekDate(string productId)
	{
		return GetAttribute(productId, GetPlatformOverridePricePrefix(productId) + "FreeSongOfTheWeek");
	}

	public string WeeklySaleWeekDate(string productId)
	{
		return GetAttribute(productId, GetPlatformOverridePricePrefix(productId) + "WeeklySaleWeek");
	}

	public bool IsWeeklySale(string productId)
	{
		return GetAttribute(productId, GetPlatformOverridePricePrefix(productId) + "WeeklySale") == "Yes"; 
	}

	/// <summary>
	/// Free-forever counts in both modes. Thapster mode has no other free path; standard mode also
	/// accepts the free-song day or week promotions and any remaining daily quota.
	/// </summary>
	public bool IsNextPlayFree (bool isThapsterMode, string productId)
	{
		if (IsFreeForever (productId))
			return true;
		if(isThapsterMode)
			return false;
		if (Promotions.IsFSD (productId))
			return true;
		if (Promotions.IsFSW (productId))
			return true;
		if (IsFreeForeverOrHasFreeQuotaLeft (productId))
			return true;
		return false;
	}

	/// <summary>
	/// Excludes free-forever products. Unlike IsNextPlayFree, it does not look at the mode.
	/// </summary>
	public bool IsNextPlayFreeNotForever(string productId)
	{
		if (IsFreeForever (productId))
			return false;
		if (Promotions.IsFSD (productId))
			return true;
		if (Promotions.IsFSW (productId))
			return true;
		if (GetFreeQuotaLeft (productId) > 0)
			return true;
		return false;
	}

	public bool IsFreeDaily (string productId)
	{
		if (!Instance.IsFreeActive (productId))
			return false;
		if (IsFreeForever (productId))
			return false;
		return true;
	}

	/// <summary>
	/// Free play must be active and the daily limit 0; a limit of 0 here means unlimited.
	/// </summary>
	public bool IsFreeForever (string productId)
	{
		if (!Instance.IsFreeActive (productId))
			return false;
		int free_limit = Instance.GetFreeDailyLimit (productId);
		return free_limit == 0;
	}

	public bool IsFreeForeverOrHasFreeQuotaLeft (string productId)
	{
		if (!Instance.IsFreeActive (productId))
			return false;
		if (IsFreeForever (productId))
			return true;
		if (GetFreeQuotaLeft (productId) > 0)
			return true;
		return false;
	}

	/// <summary>
	/// FreeActive applies only inside the promotion period, so outside it every free check that
	/// starts here is false.
	/// </summary>
	public bool IsFreeActive (string productId)
	{
		if (!IsInPromotionPeriod (productId))
			return false;

		return GetAttribute(productId, GetPlatformOverridePricePrefix(productId) + "FreeActive") == "Yes";
	}
	
	/// <summary>
	/// A free skin is usable at once unless it is VIP-only, in which case VIP must be active even
	/// if the skin is owned. A non-free skin must be owned.
	/// </summary>
	public bool IsSkinValidToUse(string skinProductId)
	{
		if(IsFreeSkin(skinProductId))
		{
			if(IsFreeSkinForVIPOnly(skinProductId))
				return IsFreeSkinForVIPValidToUse(skinProductId);
			return true;
		}
		else if(InventoryTable.Instance.HasProduct(skinProductId))
		{
			return true;
		}
		return false;
	}

	public bool IsFreeSkinForVIPValidToUse(string skinProductId)
	{
		if(!IsFreeSkinForVIPOnly(skinProductId))
			return false;

		return VIPManagerInstance.Instance.IsActive();
	}

	public bool IsSkinValidToBuy(string skinProductId)
	{
		if(IsFreeSkin(skinProductId))
		{
			return false;
		}
		else if(InventoryTable.Instance.HasProduct(skinProductId))
		{
			return false;
		}

		return IsTCPurchasableSkin(skinProductId) || IsTPPurchasableSkin(skinProductId);
	}

	public bool IsFreeSkin(string productId)
	{
		return IsSkinProduct(productId) && GetAttribute(productId, "Free") == "Yes";
	}

	public bool IsFreeSkinForVIPOnly(string productId)
	{
		return IsFreeSkin(productId) && GetAttribute(productId, "FreeForVIPOnly") == "Yes";
	}

	public int GetSkinFragmentsRequirement(string productId)
	{
		if(!IsSkinProduct(productId))
			return 0;
		return GetAttributeInt(productId, "Fragments", 0);
	}

	/// <summary>
	/// ThapCoin is preferred when both currencies are enabled; otherwise the price is 0 and the
	/// currency is None.
	/// </summary>
	public ConversionKey GetSkinPurchaseCurrency(string productId, out int price)
	{
		if(IsTCPurchasableSkin(productId))
		{
			price = GetSkinPurchaseTCPrice(productId);
			return ConversionKey.ThapCoin;
		}
		if(IsTPPurchasableSkin(productId))
		{
			price = GetSkinPurchaseTPPrice(productId);
			return ConversionKey.ThapPoint;
		}

		price = 0;
		return ConversionKey.None;
	}

	public bool IsTCPurchasableSkin(string productId)
	{
		return IsSkinProduct(productId) && GetAttribute(productId, "TC") == "Yes";
	}

	public int GetSkinPurchaseTCPrice(string productId)
	{
		int v;
		if(!int.TryParse(GetAttribute(productId, "PurchaseThapCoin"), out v ))
			return 0;
		return v;
	}

	public int GetSkinPurchaseTCPriceDiscountedFrom(string productId)
	{
		int v;
		if(!int.TryParse(GetAttribute(productId, "PurchaseThapCoinDiscountedFrom"), out v ))
			return 0;
		return v;
	}

	public bool IsTPPurchasableSkin(string productId)
	{
		return IsSkinProduct(productId) && GetAttribute(productId, "TP") == "Yes";
	}

	public int GetSkinPurchaseTPPrice(string productId)
	{
		int v;
		if(!int.TryParse(GetAttribute(productId, "PurchaseThapPoint"), out v ))
			return 0;
		return v;
	}

	public int GetSkinPurchaseTPPriceDiscountedFrom(string productId)
	{
		int v;
		if(!int.TryParse(GetAttribute(productId, "PurchaseThapPointDiscountedFrom"), out v ))
			return 0;
		return v;
	}

	public int GetBaseArcadeThapPoint(string productId)
	{
		int v;
		if(!int.TryParse(GetAttribute(productId, GetPlatformOverridePricePrefix(productId) + "ArcadeThapPoint"), out v ))
			return 0;
		return v;
	}
	
	public int GetDiscountedArcadeThapPoint(string productId)
	{
		return Instance.GetBaseArcadeThapPoint(productId);
	}

	public int GetPurchaseThapPointDiscountedFrom(string productId)
	{
		int v;
		if(!int.TryParse(GetAttribute(productId, GetPlatformOverridePricePrefix(productId) + "PurchaseThapPointDiscountedFrom"), out v ))
			return 0;
		return v;
	}

	public int GetPurchaseThapPoint(string productId)
	{
		int v;
		if(!int.TryParse(GetAttribute(productId, GetPlatformOverridePricePrefix(productId) + "PurchaseThapPoint"), out v ))
			return 0;
		return v;
	}

	/// <summary>
	/// Uses the pre-discount price when set, otherwise the current price.
	/// </summary>
	public int GetBasePurchaseThapPoint(string productId)
	{
		int v = Instance.GetPurchaseThapPointDiscountedFrom(productId);
		if(v > 0)
			return v;
		return Instance.GetPurchaseThapPoint(productId);
	}
	
	public int GetDiscountedPurchaseThapPoint(string productId)
	{
		return Instance.GetPurchaseThapPoint(productId);
	}

	/// <summary>
	/// Discounting needs a positive "discounted from" value above the current price.
	/// </summary>
	public bool IsDiscounting(string productId)
	{
		int valFrom = Instance.GetPurchaseThapPointDiscountedFrom(productId);
		int valTo = Instance.GetPurchaseThapPoint(productId);
		return valFrom > 0 && valFrom > valTo;
	}

	/// <summary>
	/// Gives 1 minus current over base. For example, 70 from 100 gives 0.3; 100 from 150 gives
	/// about 0.333, which GetDiscountPercentInt rounds up to 34. The base is the positive "from"
	/// value whenever this divides, so it never divides by zero.
	/// </summary>
	public float GetDiscountPercent(string productId)
	{
		if(!IsDiscounting(productId))
			return 0f;
		return 1f - (float)GetDiscountedPurchaseThapPoint(productId) / (float)GetBasePurchaseThapPoint(productId);
	}

	public int GetDiscountPercentInt(string productId)
	{
		return Mathf.CeilToInt(GetDiscountPercent(productId) * 100);
	}

	public int GetWeeklySalePercentHistory(string productId)
	{
		int v;
		if(!int.TryParse(GetAttribute(productId, "WeeklySalePercentHistory"), out v ))
			return 0;
		return v;
	}

	public bool IsAllowThapCoin(string productId)
	{		
		return GetAttribute(productId, GetPlatformOverridePricePrefix(productId) + "AllowThapCoin") == "Yes";
	}

	public int GetArcadeThapCoin(string productId)
	{
		int r;
		if(!int.TryParse(GetAttribute(productId, GetPlatformOverridePricePrefix(productId) + "ArcadeThapCoin"), out r))
		{
			return 0;
		}

		return r;
	}

	/// <summary>
	/// An active free-song-day promotion overrides the table with its own limit; otherwise the
	/// limit is 0 unless free play is active and FreeDailyLimit parses.
	/// </summary>
	public int GetFreeDailyLimit(string productId)
	{
		if (Promotions.IsFSD (productId)) {
			return Promotions.FSDLimit;
		}
		if (!IsFreeActive (productId))
			return 0;
		string freeLimit = GetAttribute (productId, GetPlatformOverridePricePrefix (productId) + "FreeDailyLimit");
		int r = 0;
		if (!string.IsNullOrEmpty (freeLimit) && int.TryParse (freeLimit, out r)) {
			return r;
		}
		return 0;
	}

	/// <summary>
	/// The remaining quota is the limit minus free plays, clamped at 0; a limit of 3 with 5 plays
	/// gives 0.
	/// </summary>
	public int GetFreeQuotaLeft (string productId)
	{
		int lim = Instance.GetFreeDailyLimit (productId);
		int played = AccountPlaysTable.Instance.GetPlayCount (productId, "FreePlay");
		int q = lim - played;
		if (q < 0)
			q = 0;
		return q;
	}

	/// <summary>
	/// The text is not clamped: 5 plays against a limit of 3 reads "5/3".
	/// </summary>
	public string GetFreeQuotaString (string productId)
	{
		int lim = Instance.GetFreeDailyLimit (productId);
		int played = AccountPlaysTable.Instance.GetPlayCount (productId, "FreePlay");
		return played + "/" + lim;
	}

	public int GetThapsterModeTicket(string productId)
	{
		int r;
		if(!int.TryParse(GetAttribute(productId, GetPlatformOverrideStatusPrefix(productId) + "TM_Ticket"), out r))
		{
			return 0;
		}		
		return r;
	}

	public bool IsAndroidOverridePrice(string productId)
	{
		return GetAttribute(productId, "AndroidOverridePrice") == "Yes";
	}

	/// <summary>
	/// On Android, a product with AndroidOverridePrice "Yes" reads its price attributes from
	/// "Android_" copies, such as Android_ArcadeThapCoin. Other platforms use the plain names.
	/// </summary>
	public string GetPlatformOverridePricePrefix(string productId)
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			return IsAndroidOverridePrice(productId) ? "Android_" : string.Empty;
		}
		return string.Empty;
	}

	public bool IsAndroidOverrideStatus(string productId)
	{
		return GetAttribute(productId, "AndroidOverrideStatus") == "Yes";
	}
	
	/// <summary>
	/// Same switch for status attributes (online, suspension, dates and targeting), controlled by
	/// its own AndroidOverrideStatus flag.
	/// </summary>
	public string GetPlatformOverrideStatusPrefix(string productId)
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			return IsAndroidOverrideStatus(productId) ? "Android_" : string.Empty;
		}
		return string.Empty;
	}

	public bool IsAndroidOverrideMessage(string productId)
	{
		return GetAttribute(productId, "AndroidOverrideMessage") == "Yes";
	}
	
	/// <summary>
	/// Same switch for localized message attributes, controlled by AndroidOverrideMessage.
	/// </summary>
	public string GetPlatformOverrideMessagePrefix(string productId)
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			return IsAndroidOverrideMessage(productId) ? "Android_" : string.Empty;
		}
		return string.Empty;
	}

	/// <summary>
	/// Parses the max-score JSON for the given lane and difficulty; legacy data is keyed by
	/// difficulty alone.
	/// </summary>
	public MaxScoreInfoCompact GetMaxScore(string productId, Lane lane, Difficulty difficulty)
	{
		if(ThapsterConfig.Instance.isLegacyDatabaseData) {
			if(GameModeKeys.GetDefaultLane(difficulty) != lane) {
			}
			string jsonStr = GetAttribute (productId, "MaxInfo_" + difficulty);
			return MaxScoreInfo.FromJsonString(jsonStr);
		}

		var info_str = GetAttribute (productId, "MaxInfo_" + GameModeKeys.GetModeDiffcultyString(lane, difficulty));
		return MaxScoreInfo.FromJsonString(info_str);
	}

	[ObsoleteAttribute]
	public void GetMaxScores(string productId, out MaxScoreInfoCompact easy, out MaxScoreInfoCompact medium, out MaxScoreInfoCompact hard)
	{
		if(!ThapsterConfig.Instance.isLegacyDatabaseData) {
		}

		string jsonStr;

		jsonStr = GetAttribute (productId, "MaxInfo_easy");
		easy = MaxScoreInfo.FromJsonString(jsonStr);

		jsonStr = GetAttribute (productId, "MaxInfo_medium");
		medium = MaxScoreInfo.FromJsonString(jsonStr);

		jsonStr = GetAttribute (productId, "MaxInfo_hard");
		hard = MaxScoreInfo.FromJsonString(jsonStr);
	}

	/// <summary>
	/// Expects productId to exist in the table; ContainsFilterTag only guards against a null tag
	/// array.
	/// </summary>
	public string[] GetFilterTags(string productId)
	{
		return GetProduct(productId).GetAttributes("FilterTags");
	}

	public bool ContainsFilterTag(string productId, string tag)
	{
		if(string.IsNullOrEmpty(tag))
			return false;
		var tags = GetFilterTags(productId);
		if(tags == null)
			return false;
		for(int i = 0; i < tags.Length; i++)
			if(tags[i] == tag)
				return true;
		return false;
	}

	/// <summary>
	/// True if any one of the given tags is present; null or empty tags never match.
	/// </summary>
	public bool ContainsAnyFilterTag(string productId, params string[] tags)
	{
		if(tags == null)
			return false;
		for(int i = 0; i < tags.Length; i++)
			if(ContainsFilterTag(productId, tags[i]))
				return true;
		return false;
	}

	/// <summary>
	/// A missing or non-numeric value gives 0.
	/// </summary>
	public int GetMinimumLevelRequired(string productId)
	{
		int i = 0;
		int.TryParse(GetAttribute(productId, "MinimumLevelRequired"), out i);
		return i;
	}
}
