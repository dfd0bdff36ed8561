/*
 * Runs the theme shop screen: it lists skin products in pages of ten, filtered by a category and
 * by rarity toggles, and lets the player favorite, buy or preview them. Toggle-group events and
 * the paging methods only set flags and change the page or category. Update then clears and
 * rebuilds the list in LoadSkin and adds one item per frame, so a reload is never done inside the
 * event itself. "Skin_Update_" keys in PlayerPrefSettings hold the skins that were new on the last
 * visit, and Awake compares against them to show notice icons. "Skin_Fav_" keys hold the
 * favorites, whose number is capped by the "MaxFavoritedTheme" game variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Manager and manipulator for the Theme Shop UI.
/// </summary>
public class ThemeShopManager : MonoBehaviour
{
	public GameObject skinItem;
	public MessageProductControl categoryInfo;
	public Transform skinItemParent;
	public NGUIToggleGroup skinToggleGroup;
	public NGUIToggleGroup rareFilterToggleGroup;
	public NGUIToggleGroup categoryToggleGroup;
	public GameObject dragCamera;
	public UITable skinTable;
	public SkinInfoControl skinInfoControl;
	private List<GameObject> disabledCameras;
	public BuySkinButton skinInfoBuyButton;
	public GameObject vipFilter;
	private SpringPosition spring;
	private Vector3 dragPosition;
	public UISprite[] categoryIconList;
	public GameObject rareFilterItem;
	public UITable rareFilterTable;

	/// <summary>
	/// Zero means no rarity toggle has been chosen yet, and LoadSkin then keeps every rarity;
	/// otherwise it holds the parsed id of the selected rarity toggle.
	/// </summary>
	private int rareFilter = 0;

	private List<GameObject> showSkinItem;
	private List<DdbItem> allSkin;
	/// <summary>
	/// Cached skin product list, filled on the first LoadSkin and reused by every later reload
	/// except the Favorite category.
	/// </summary>
	private List<DdbItem> productTable;
	/// <summary>
	/// Set while items are being added so the next Update repositions the table; once adding has
	/// finished it also selects the first item.
	/// </summary>
	private bool needReposition = true;
	private bool needReloadItem = true;
	private bool isFirstLoad = true;
	public ThemeCategory currentCategory = ThemeCategory.NewRelease;
	private Dictionary<int, GameObject> rareFilterDict = new Dictionary<int, GameObject>();
	/// <summary>
	/// One-based page index, clamped into 1..maxPage at the end of LoadSkin.
	/// </summary>
	private int currentPage = 1;
	/// <summary>
	/// Page size: Update adds at most this many items per reload.
	/// </summary>
	private int maxItemRender = 10;
	private int maxPage = 1;
	/// <summary>
	/// True while Update is still adding the current page one item per frame; BuySkin ignores
	/// requests during this time.
	/// </summary>
	private bool addingItem = true;
	public UILabel pageText;
	public AudioClip sfx_categorySelect;
	public AudioClip sfx_itemSelect;
	public AudioClip sfx_shop;
	List<string> newSkinList;
	/// <summary>
	/// Snapshot of the "Skin_Update_" keys taken in Awake before they are rewritten, so AddSkinItem
	/// can tell which new skins were already marked on the last visit.
	/// </summary>
	List<string> backupSeenSkin;
	List<DdbItem> loadedSkins;

	/// <summary>
	/// Maps a rarity of 1 to 4 to a color code, and any other value to the rarity-1 code. With
	/// isHex it returns "#RRGGBBFF" for HTML color parsing; otherwise it returns the bracketed
	/// inline tag, so rareType 2 gives "[7195FF]".
	/// </summary>
	public static string GetRareColorCode(int rareType, bool isHex)
	{
		string code;
		switch (rareType)
		{
			case 1:
				code = "FFFFFF";
				break;
			case 2:
				code = "7195FF";
				break;
			case 3:
				code = "FFFF72";
				break;
			case 4:
				code = "FFA400";
				break;
			default:
				code = "FFFFFF";
				break;
		}
		if (isHex == true)
			return "#" + code + "FF";
		else
			return "[" + code + "]";
	}

	/// <summary>
	/// Rarity 1 to 4 map to their names; -1 and any other value fall back to "Common".
	/// </summary>
	public static string GetRareDisplayName(int rareType)
	{
		switch (rareType)
		{
			case 1:
				return "Common";
			case 2:
				return "Uncommon";
			case 3:
				return "Rare";
			case 4:
				return "Legendary";
			default:
				return "Common";
			case -1:
				return "Common";
		}
	}

	/// <summary>
	/// Registers the hardware back handler, then records the drag camera start position so each
	/// reload can scroll back to it.
	/// </summary>
	void Awake()
	{
		HardwareBack.Register(this.CloseThemeShop);

		dragPosition = dragCamera.transform.localPosition;
		skinItem.SetActive(false);
		GlobalManager.PlaySFX(sfx_shop);

		// The old keys are copied before ClientUpdateDataList below replaces them with the skins
		// that are new now.
		backupSeenSkin = GetLastClientUpdate().ToList();
		newSkinList = new List<string>();
		foreach (var x in ProductsTable.Instance.GetSkinProducts(false, true, false, true))
		{ 
			if (ProductsTable.Instance.IsNew(x.GetHashKey()))
			{
				newSkinList.Add(x.GetHashKey());
			}
		}
		
		ClientUpdateDataList(newSkinList);
    }

	/// <summary>
	/// Event subscriptions made here are removed in OnDestroy. The other cameras are disabled
	/// before the first category is forced.
	/// </summary>
	void Start()
	{
        MeldaniaAnalyticsTagManager.TrackEventThemeCategory(currentCategory);
        needReloadItem = true;
		rareFilterToggleGroup.toggleChangedNoti += ChangeRareFilter;
		categoryToggleGroup.toggleChangedNoti += ChangeCategoryNoti;
        skinToggleGroup.toggleChangedNoti += ChangeSkinNoti;
        VIPManagerInstance.Instance.OnVIPEvent += VipNoti;

        DisableCameras();
		ForceChangeCategory(ThemeCategory.NewRelease);
    }

	void OnDestroy()
	{
		rareFilterToggleGroup.toggleChangedNoti -= ChangeRareFilter;
		categoryToggleGroup.toggleChangedNoti -= ChangeCategoryNoti;
		VIPManagerInstance.Instance.OnVIPEvent -= VipNoti;
		skinToggleGroup.toggleChangedNoti -= ChangeSkinNoti;

		PreGameDialog.TryRestart();
		HardwareBack.Unregister(this.CloseThemeShop);
	}

	/// <summary>
	/// Lets the song select screen refresh its new-item state, then restores the cameras this
	/// screen hid before destroying it.
	/// </summary>
	public void CloseThemeShop()
	{
		var ssscene = GameObject.FindObjectOfType<SongSelectScreen>();
		if (ssscene != null)
		{
			ssscene.CheckThemeShopNewItem();
		}
		GlobalManager.PlaySFX(sfx_shop);
		EnableCameras();
		UnityEngine.Object.Destroy(gameObject);
	}

	/// <summary>
	/// Deactivates every enabled UICamera whose layer is not in the skip list below, and remembers
	/// each one so EnableCameras can restore exactly that set.
	/// </summary>
	void DisableCameras()
	{
		disabledCameras = new List<GameObject>();
		var cameras = FindObjectsOfType<UICamera>();
		foreach (var cam in cameras)
		{
			if (cam.gameObject.layer == LayerMask.NameToLayer("RandomReward"))
			{
				continue;
			}
			else if (cam.gameObject.layer == LayerMask.NameToLayer("RandomReward2"))
			{
				continue;
			}
			else if (cam.gameObject.layer == LayerMask.NameToLayer("2D Background"))
			{
				continue;
			}
			else if (cam.gameObject.layer == LayerMask.NameToLayer("Default"))
			{
				continue;
			}
			else if (cam.gameObject.layer == LayerMask.NameToLayer("ParticleBackground"))
			{
				continue;
			}
			else if( cam.gameObject.layer == LayerMask.NameToLayer("Tutorial") ) 
			{
				continue;
			}
			if (cam.enabled)
			{
				cam.gameObject.SetActive(false);
				disabledCameras.Add(cam.gameObject);
			}
		}
	}

	/// <summary>
	/// Does nothing if DisableCameras never ran; otherwise it reactivates the recorded cameras and
	/// empties the list so a second call has no effect.
	/// </summary>
	void EnableCameras()
	{
		if (disabledCameras == null)
			return;

		foreach (var cam in disabledCameras)
		{
			cam.gameObject.SetActive(true);
		}
		disabledCameras.Clear();
	}

	/// <summary>
	/// Frame loop that carries out the work the flags request, in order: reload, reposition, then
	/// add one item.
	/// </summary>
	void Update()
	{
		if (spring == null)
		{
			// The SpringPosition is looked up lazily and may still be absent, so every later use
			// is null-checked.
			spring = dragCamera.GetComponent<SpringPosition>();
		}

		// A reload scrolls the drag camera back to the stored y. It also disables the spring and
		// retargets it so it cannot pull the view back to the old scroll position.
		if (needReloadItem)
		{
			// Remove toggle.
			skinToggleGroup.ClearList();

			// Reload all skin.
			LoadSkin();
			needReloadItem = false;
			needReposition = true;

			Vector3 newPos = dragCamera.transform.localPosition;
			newPos.y = dragPosition.y;
			dragCamera.transform.localPosition = newPos;

			if (spring != null)
			{
				spring.enabled = false;
				spring.target = dragPosition;
			}
		}

		if (needReposition)
		{
			// Items are created inactive, so each one becomes visible on the frame after it was
			// added, when this pass activates it as lastAddItem.
			if (lastAddItem != null)
				lastAddItem.SetActive(true);
			skinTable.Reposition();
			needReposition = false;
			if (addingItem == false)
				skinToggleGroup.SelectFirstItem();
		}

		if (addingItem)
		{
			// Index into loadedSkins for the item being added. With 23 skins on page 3, start is
			// 20 and addingIndex runs 0, 1, 2 before index 23 reaches the end.
			var start = (currentPage - 1) * maxItemRender;
			int index = start + addingIndex;

			if (addingIndex < maxItemRender && index < loadedSkins.Count)
			{
				if (loadedSkins != null)
				{
					
					AddSkinItem(loadedSkins[index]); // Add skin per frame.
					addingIndex++;
					needReposition = true;

					if (addingIndex >= loadedSkins.Count)
					{
						addingItem = false;
						addingIndex = 0;
					}
					else
					{
						skinTable.Reposition();
					}
				}
			}
			else
			{
				// The page is full or the list has run out: adding stops, and the next frame's
				// reposition selects the first item.
				addingItem = false;
				addingIndex = 0;
				needReposition = true;
			}
		}
	}

	/// <summary>
	/// Refreshes the selected item card, the info panel and the currency widgets from the product
	/// data for the selected toggle id.
	/// </summary>
	public void UpdateUI()
	{
		var selectedSkinId = skinToggleGroup.GetSelectingGameObjectToggle().GetComponent<NGUIToggle>().id;
		var previewSkin = ProductsTable.Instance.GetProduct(selectedSkinId);

		bool hasProduct = InventoryTable.Instance.HasProduct(previewSkin.GetHashKey());
		skinToggleGroup.GetSelectingGameObjectToggle().GetComponent<ProductSkinControl>().SetData(previewSkin);
		skinInfoControl.UpdateSkinInfo();
		CurrencyWidget.SyncAllWidgets();
	}

	/// <summary>
	/// Instantiates the hidden template under skinItemParent, registers its toggle under the skin's
	/// hash key and fills it with the product data.
	/// </summary>
	private void AddSkinItem(DdbItem data)
	{
		if (showSkinItem == null)
			showSkinItem = new List<GameObject>();

		GameObject item = Instantiate(skinItem) as GameObject;
		lastAddItem = item;
		item.transform.SetParent(skinItemParent, false);

		item.SetActive(false);
		NGUIToggle toggle = item.GetComponent<NGUIToggle>();
		toggle.name = this.name;
		toggle.id = data.GetHashKey();
		skinToggleGroup.AddToggle(toggle);

		ProductSkinControl prod = item.GetComponent<ProductSkinControl>();
		prod.SetData(data);

		
        // A notice icon shows only for a skin that is new now and had no "Skin_Update_" key in the
        // Awake snapshot; an empty snapshot shows no icons at all.
        bool itemNew = ProductsTable.Instance.IsNew(data.GetHashKey());
        if (backupSeenSkin.Count > 0 && itemNew)
        {
            bool isNew = !backupSeenSkin.Contains("Skin_Update_" + data.GetHashKey());
			prod.ShowNotiIcon(isNew);
        }
        else
            prod.ShowNotiIcon(false);

        showSkinItem.Add(item);
		needReposition = true;
	}

	private int addingIndex = 0;
	private GameObject lastAddItem;
	/// <summary>
	/// Rebuilds loadedSkins for the current category, rarity filter and page count; Update then
	/// adds the items.
	/// </summary>
	private void LoadSkin()
	{
		// clear skin item.
		foreach (Transform item in skinItemParent.gameObject.GetComponentInChildren<Transform>())
		{
			// The item template and the category info panel are the two children that are kept.
			// Destroy only takes effect later, so other items are also deactivated at once.
			if (item.gameObject != skinItem && item.gameObject != categoryInfo.gameObject)
			{
				Destroy(item.gameObject);
				item.gameObject.SetActive(false);
			}
		}

		if (showSkinItem != null)
			showSkinItem.Clear();

		skinTable.Reposition();

		// Load all skin.
		if (productTable == null)
		{
			// Fetched once, with the skin count stored to preferences at that time.
			productTable = ProductsTable.Instance.GetSkinProducts(false, true, false, true);
			PlayerPrefSettings.SetInt("Skin_Count", productTable.Count, true);
		}

		addingIndex = 0;
		addingItem = true;
		

		// Favorite uses its own list, and below it skips PassFilter because the favorite list is
		// the category.
		if (currentCategory == ThemeCategory.Favorite)
		{
			allSkin = ProductsTable.Instance.GetFavoriteSkin();
		}
		else
		{
			allSkin = productTable;
		}
		
		if (loadedSkins == null)
			loadedSkins = new List<DdbItem>();
		else
			loadedSkins.Clear();

		for (int i = 0; i < allSkin.Count; i++)
		{
			string skinId = allSkin[i].GetHashKey();

			int rareType;
			// A missing or non-numeric Rarity leaves rareType at 0, which gets no filter toggle
			// and sorts last.
			int.TryParse(allSkin[i].GetAttribute("Rarity"), out rareType);

			// Creates one rarity filter toggle the first time each rarity appears; the dictionary
			// keeps later reloads from creating it again. The toggle id is the rarity number,
			// which ChangeRareFilter parses back.
			if (rareType != 0 && !rareFilterDict.ContainsKey(rareType))
			{
				var newFilter = GameObject.Instantiate(rareFilterItem) as GameObject;
				newFilter.SetActive(true);
				newFilter.name = rareType.ToString() + GetRareDisplayName(rareType);
				var filterToggle = newFilter.GetComponentInChildren<NGUIToggle>();
				filterToggle.id = rareType.ToString() + "";
				filterToggle.isOn = true;
				newFilter.GetComponentInChildren<UILabel>().text = GetRareDisplayName(rareType);
				Color c = new Color();
				switch (rareType)
				{
					case 1:
						ColorUtility.TryParseHtmlString("#5F6D9AFF", out c);
						break;
					case 2:
						ColorUtility.TryParseHtmlString("#469DEFFF", out c);
						break;
					case 3:
						ColorUtility.TryParseHtmlString("#F5B92FFF", out c);
						break;
					case 4:
						ColorUtility.TryParseHtmlString("#E1940BFF", out c);
						break;
					default:
						ColorUtility.TryParseHtmlString("#8A8A8AFF", out c);
						break;
				}
				var rareBorder = newFilter.GetComponentInChildren<UISprite>();
				rareBorder.color = c;
				newFilter.transform.SetParent(rareFilterTable.transform, false);
				rareFilterTable.Reposition();
				rareFilterDict.Add(rareType, newFilter);
			}

			// Before any rarity toggle is chosen every rarity passes; after that, only skins whose
			// rarity toggle is on pass.
			if (rareFilter == 0 || rareFilterToggleGroup.isToggleOn(rareType.ToString()))
			{
				if ((currentCategory == ThemeCategory.Favorite) || PassFilter(skinId))
					loadedSkins.Add(allSkin[i]);
			}
		}

		// If the opening New Release category is empty, the shop switches to All and reloads once.
		// isFirstLoad is cleared before the nested call so it cannot fall back again.
		if (isFirstLoad && currentCategory == ThemeCategory.NewRelease && loadedSkins.Count <= 0)
		{
			ForceChangeCategory(ThemeCategory.All);
			isFirstLoad = false;
			LoadSkin();
			return;
		}

		// Outside New Release the final order is rarity descending, with missing rarity counted as
		// 0, then display name ascending.
		if (currentCategory != ThemeCategory.NewRelease)
		{
			loadedSkins.Sort((a, b) =>
			{
				string x = a.GetAttribute("Rarity");
				string y = b.GetAttribute("Rarity");
				int res = 0;
				if (!string.IsNullOrEmpty(x) && !string.IsNullOrEmpty(y))
				{
					res = int.Parse(x) - int.Parse(y);
				}
				return res;
			});


			var sortedLoadedSkins = loadedSkins.OrderByDescending(x => string.IsNullOrEmpty(x.GetAttribute("Rarity")) ? 0 : int.Parse(x.GetAttribute("Rarity")))
							.ThenBy(y => ProductsTable.Instance.GetDisplayName(y.GetHashKey())).ToList();

			loadedSkins = sortedLoadedSkins;
		}

		//Change order 
		if (currentCategory == ThemeCategory.NewRelease)
		{
			// New Release orders by release value, then rarity, then name. The "1" prefix makes an
			// empty release string parse to 1, so "123" becomes 1123 and an unparsable one becomes
			// 0. Either way an undated skin sorts after any dated one.
			var newSortedLoadedSkins = loadedSkins.OrderByDescending(x =>
				{
					int releaseDate;
					int.TryParse("1" + ProductsTable.Instance.GetReleaseDate(x.GetHashKey()), out releaseDate);
					return releaseDate;
				})
				.ThenByDescending(x =>
				{
					string rarity = x.GetAttribute("Rarity");
					return string.IsNullOrEmpty(rarity) ? 0 : int.Parse(rarity);
				})
				.ThenBy(y => ProductsTable.Instance.GetDisplayName(y.GetHashKey())).ToList();

			loadedSkins = newSortedLoadedSkins;
		}

		// With 23 skins maxPage is 3. With none it is 0, so currentPage clamps to 0 and then 1,
		// maxPage is raised to 1, and the label reads "1/1".
		maxPage = Mathf.CeilToInt((float)loadedSkins.Count / maxItemRender);
		if (currentPage > maxPage)
			currentPage = maxPage;
		if (currentPage <= 0)
			currentPage = 1;
		if (maxPage < 1)
			maxPage = 1;
		pageText.text = currentPage + "/" + maxPage;

		isFirstLoad = false;
	}

	/// <summary>
	/// Decides whether a skin belongs to the current category; a category without a case here
	/// admits nothing.
	/// </summary>
	private bool PassFilter(string skinId)
	{
		switch (currentCategory)
		{
			case ThemeCategory.All:
				return true;
			case ThemeCategory.Owned:
				return InventoryTable.Instance.HasProduct(skinId) && ProductsTable.Instance.IsSkinValidToUse(skinId);
			case ThemeCategory.NewRelease:
				return ProductsTable.Instance.IsNew(skinId);
			case ThemeCategory.Shop:
				return ProductsTable.Instance.IsTPPurchasableSkin(skinId) || ProductsTable.Instance.IsTCPurchasableSkin(skinId);
			case ThemeCategory.Ability:
				// A skin counts for Ability if any ability has no trigger limit or a positive one;
				// abilities with zero or fewer triggers are skipped.
				var abilities = ProductsTable.Instance.GetSkinAbilities(skinId);
				foreach (var a in abilities)
				{
					if (a.triggers.HasValue && a.triggers <= 0)
						continue;
					return true;
				}
				return false;
			case ThemeCategory.VIPOnly:
				return ProductsTable.Instance.IsFreeSkinForVIPOnly(skinId);
			case ThemeCategory.Free:
				return ProductsTable.Instance.IsFreeSkin(skinId) && !ProductsTable.Instance.IsFreeSkinForVIPOnly(skinId);
			default:
				return false;
		}
	}

	/// <summary>
	/// Matches toggle ids without regard to case; any unknown id falls back to All.
	/// </summary>
	private ThemeCategory ParseCategory(string category)
	{
		switch (category.ToLower())
		{
			case "category_all":
				return ThemeCategory.All;
			case "category_owned":
				return ThemeCategory.Owned;
            case "category_new":
                return ThemeCategory.NewRelease;
            case "category_shop":
                return ThemeCategory.Shop;
            case "category_ability":
                return ThemeCategory.Ability;
            case "category_viponly":
				return ThemeCategory.VIPOnly;
            case "category_free":
                return ThemeCategory.Free;
			case "category_favorite":
				return ThemeCategory.Favorite;
            default:
                return ThemeCategory.All;
        }
	}

	/// <summary>
	/// Selects the category toggle by id "category_" plus the lower-cased enum name, for example
	/// "category_viponly", then refreshes the info panel.
	/// </summary>
	public void ForceChangeCategory(ThemeCategory category)
	{
        MeldaniaAnalyticsTagManager.TrackEventThemeCategory(currentCategory);
        categoryToggleGroup.SelectItem("category_" + category.ToString().ToLower());
		UpdateCategoryInfo();
    }

    /// <summary>
    /// Copies the icon from the category sprite whose object name matches the current category,
    /// then sets the localized title and text. The All category hides the panel.
    /// </summary>
    private void UpdateCategoryInfo()
	{
		foreach (var ic in categoryIconList)
		{
			if (ic.gameObject.name == "category_" + currentCategory.ToString().ToLower())
			{
				this.categoryInfo.icon.spriteName = ic.spriteName;
				this.categoryInfo.icon.MakePixelPerfect();
				this.categoryInfo.icon.gameObject.SetActive(true);
				break;
			}
		}

		switch (currentCategory)
		{
			case ThemeCategory.All:
				this.categoryInfo.name.text = Locale.Strings.theme_category_all;
				this.categoryInfo.description.text = Locale.Strings.theme_category_all_desc;
				this.categoryInfo.gameObject.SetActive(false);
				break;
			case ThemeCategory.NewRelease:
				this.categoryInfo.name.text = Locale.Strings.theme_category_newRelease;
                this.categoryInfo.description.text = Locale.Strings.theme_category_newRelease_desc;
                this.categoryInfo.gameObject.SetActive(true);
                break;
            case ThemeCategory.Shop:
                this.categoryInfo.name.text = Locale.Strings.theme_category_shop;
                this.categoryInfo.description.text = Locale.Strings.theme_category_shop_desc;
                this.categoryInfo.gameObject.SetActive(true);
                break;
            case ThemeCategory.Ability:
                this.categoryInfo.name.text = Locale.Strings.theme_ability;
                this.categoryInfo.description.text = Locale.Strings.theme_ability_desc;
                this.categoryInfo.gameObject.SetActive(true);
                break;
            case ThemeCategory.VIPOnly:
                this.categoryInfo.name.text = Locale.Strings.theme_category_VIPOnly;
                this.categoryInfo.description.text = Locale.Strings.theme_category_VIPOnly_desc;
                this.categoryInfo.gameObject.SetActive(true);
                break;
            case ThemeCategory.Free:
                this.categoryInfo.name.text = Locale.Strings.theme_category_Free;
                this.categoryInfo.description.text = Locale.Strings.theme_category_Free_desc;
                this.categoryInfo.gameObject.SetActive(true);
                break;
            case ThemeCategory.Event:
                this.categoryInfo.name.text = Locale.Strings.theme_category_event;
                this.categoryInfo.description.text = Locale.Strings.theme_category_event_desc;
				this.categoryInfo.gameObject.SetActive(true);
				break;
			case ThemeCategory.Owned:
				this.categoryInfo.name.text = Locale.Strings.theme_category_owned;
				this.categoryInfo.description.text = Locale.Strings.theme_category_owned_desc;
				this.categoryInfo.gameObject.SetActive(true);
				break;
			case ThemeCategory.Favorite:
				string desc = Locale.Strings.theme_category_favorite_desc;
				// The placeholder XXXXX in the localized text is replaced with the favorite limit.
				desc = desc.Replace("XXXXX", GameVarsTable.Instance.GetValueInt("MaxFavoritedTheme").ToString());
				this.categoryInfo.name.text = Locale.Strings.theme_category_favorite;
                this.categoryInfo.description.text = desc;
				this.categoryInfo.gameObject.SetActive(true);
				break;
		}
	}

    /// <summary>
    /// Adds or removes a favorite, then refreshes the affected item card and reselects it.
    /// </summary>
    public void SetFavorite(ProductSkinControl psc, string id, bool isOn)
    {
        // A VIP-only skin cannot be favorited without active VIP; the VIP dialog is shown and no
        // UI refresh happens.
        if (isOn && ProductsTable.Instance.IsFreeSkinForVIPOnly(id))
        {
            if (!VIPManagerInstance.Instance.IsActive())
            {
                VIPInfoDialog.Show(VIPInfoDialog.VIPInfoDialogCaption.ExclusiveContents, "ThemeShop");

                return;
            }
        }
		if (isOn)
		{
			// A new favorite is stored only while the count of "Skin_Fav_" keys is below the
			// limit. Otherwise a message offers to open the Favorite category.
			if (GameVarsTable.Instance.GetValueInt("MaxFavoritedTheme") != null
			&& PlayerPrefSettings.GetKeysWithPrefix("Skin_Fav_").Length < GameVarsTable.Instance.GetValueInt("MaxFavoritedTheme"))
			{
				PlayerPrefSettings.WrapSetBool("Skin_Fav_" + id, true);
				UserTheme.LastSelectedTheme = id;
			}
			else
			{
				string desc = Locale.Strings.favoriteThemeMax;
				desc = desc.Replace("XXXXX", GameVarsTable.Instance.GetValueInt("MaxFavoritedTheme").ToString());

				MsgBox.YesNo(Locale.Strings.themeShopHeader, desc, () => {

					ForceChangeCategory(ThemeCategory.Favorite);
				});
			}
		}
		else
		{
			RemoveFavorite(id);
		}

		if (psc != null)
		{
			psc.SetData(ProductsTable.Instance.GetProduct(id));
			if (psc.gameObject == skinToggleGroup.GetSelectingGameObjectToggle())
			{
				skinInfoControl.UpdateFavoriteToggle();
			}
		}
		else
		{
			// With no card given, the card of the selected item is refreshed.
			skinToggleGroup.GetSelectingGameObjectToggle().GetComponent<ProductSkinControl>().SetData(ProductsTable.Instance.GetProduct(id));
			skinInfoControl.UpdateFavoriteToggle();
		}

        skinToggleGroup.SelectItem(id);
    }

	/// <summary>
	/// Deletes the favorite key only when a key with that prefix is found.
	/// </summary>
	public void RemoveFavorite(string id)
	{
		string[] skinFav = PlayerPrefSettings.GetKeysWithPrefix("Skin_Fav_" + id);
		if (skinFav != null && skinFav.Length > 0 && !string.IsNullOrEmpty(skinFav[0]))
		{
			PlayerPrefSettings.DeleteKey("Skin_Fav_" + id, true);
		}
	}

	public bool IsThemeFavorite(string id)
	{
		string[] skinFav = PlayerPrefSettings.GetKeysWithPrefix("Skin_Fav_" + id);
		if (skinFav != null && skinFav.Length > 0 && !string.IsNullOrEmpty(skinFav[0]))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shows the skin's display name followed by the lock text, whose XXXXX placeholder is replaced
	/// with the minimum level.
	/// </summary>
	public void CallLockTheme(ProductSkinControl psc, string id)
	{
		string sameName = ProductsTable.Instance.GetDisplayName(id) + Locale.Strings.ThemeShop_LockTheme_description.Replace("XXXXX", ProductsTable.Instance.GetMinimumLevelRequired(id).ToString());
		MsgBox.OneOption(Locale.Strings.ThemeShop_LockTheme_topic, sameName, Locale.Strings.ok); 
	}

	public void BuySkin()
	{
		BuySkin(skinToggleGroup.GetSelectingToggleId());
	}

	/// <summary>
	/// Ignored while a page is still being filled. The buy button fires only if selecting the id
	/// made both the toggle group and the info panel point at that skin.
	/// </summary>
	public void BuySkin(string id)
	{
		if (addingItem)
			return;
		skinToggleGroup.SelectItem(id);
		if (skinInfoControl.currentSkinId == id && skinToggleGroup.GetSelectingToggleId() == id)
		{
			skinInfoBuyButton.OnClickBuy();
		}
	}

	public static string[] GetLastClientUpdate()
	{
		return PlayerPrefSettings.GetKeysWithPrefix("Skin_Update_");
	}

	/// <summary>
	/// Returns false when there are no "Skin_Update_" keys at all or when the id has one; only an
	/// id missing from a non-empty key set counts as unseen.
	/// </summary>
	public static bool IsUnseenTheme(string id)
    {
		string[] skinUpdate = GetLastClientUpdate();
		if (skinUpdate.Length > 0)
        {
            foreach (var skinup in skinUpdate)
            {
				if (skinup == "Skin_Update_" + id)
                {
					return false;
				}
            }
        }
		else if (skinUpdate.Length == 0)
        {
			return false;
        }
		return true;
    }

	/// <summary>
	/// Replaces all "Skin_Update_" keys with one key for each skin in the given list.
	/// </summary>
	void ClientUpdateDataList(List<string> skinData)
    {
		PlayerPrefSettings.DeleteKeysWithPrefix("Skin_Update_");

		foreach (var item in skinData)
		{
			PlayerPrefSettings.WrapSetBool("Skin_Update_" + item, true);
		}
	}

    #region Paging
    /// <summary>
    /// Each paging method changes currentPage only within 1..maxPage and sets needReloadItem, so
    /// the next Update rebuilds that page.
    /// </summary>
    public void NextPage()
	{
		if (currentPage < maxPage)
		{
			currentPage++;
			needReloadItem = true;
			GlobalManager.PlaySFX(sfx_categorySelect);
		}
	}

	public void PreviousPage()
	{
		if (currentPage > 1)
		{
			currentPage--;
			needReloadItem = true;
			GlobalManager.PlaySFX(sfx_categorySelect);
		}
	}

	public void FirstPage()
	{
		if (currentPage > 1)
		{
			currentPage = 1;
			needReloadItem = true;
			GlobalManager.PlaySFX(sfx_categorySelect);
		}
	}

	public void LastPage()
	{
		if (currentPage < maxPage)
		{
			currentPage = maxPage;
			needReloadItem = true;
			GlobalManager.PlaySFX(sfx_categorySelect);
		}
	}
	#endregion

	#region NGUI Listener	
	/// <summary>
	/// The selected toggle id is the rarity number given to it in LoadSkin; a new filter restarts
	/// at page 1.
	/// </summary>
	public void ChangeRareFilter(object sender, EventArgs e)
	{
		this.rareFilter = int.Parse(rareFilterToggleGroup.GetSelectingToggleId());
		needReloadItem = true;
		currentPage = 1;
		GlobalManager.PlaySFX(sfx_categorySelect);
	}

    /// <summary>
    /// Looks up the display name of the selected skin and sends it to the analytics view events
    /// along with the category.
    /// </summary>
    public void ChangeSkinNoti(object sender, EventArgs e)
    {
        string id = ProductsTable.Instance.GetDisplayName(skinToggleGroup.GetSelectingToggleId());
        MeldaniaAnalyticsTagManager.TrackEventThemeView(id);
        MeldaniaAnalyticsTagManager.TrackScreenThemeViewWithCategory(id, currentCategory);
    }

    /// <summary>
    /// Switching category restarts at page 1 and refreshes the info panel; the list itself is
    /// rebuilt on the next Update.
    /// </summary>
    public void ChangeCategoryNoti(object sender, EventArgs e)
	{
		this.currentCategory = ParseCategory(categoryToggleGroup.GetSelectingToggleId());
		needReloadItem = true;
		currentPage = 1;
		UpdateCategoryInfo();
		GlobalManager.PlaySFX(sfx_categorySelect);
	}

    /// <summary>
    /// VIP state changes which skins pass some categories, so the list is reloaded; an expiry also
    /// shows a message.
    /// </summary>
    void VipNoti(object sender, VIPEventArgs e)
    {
        if (!e.active)
        {
            MsgBox.OK("VIP", "VIP has expired.");
		}

		needReloadItem = true;
    }
	#endregion

    #region THEME VIP RESET
    /// <summary>
    /// Sends a theme inventory reset request for the account to the second resolved server
    /// endpoint, with a new GUID as request token. An activity view stays up until the transaction
    /// returns. The result is then parsed into the response, the transaction is disposed and the
    /// optional callback receives the response.
    /// </summary>
    public static void ResetThemeInventory(string accountId, Action<ResponseBase> callback = null)
    {
        string requestToken = Guid.NewGuid().ToString();
        string script = ServerScripts.Core_ThemeShopReset;
        string scriptUrl = ServerSettings.ResolvedServerEndPoint[1] + "/" + script + "?" + "aid=" + accountId;
        DatabaseHubTransaction transaction = new DatabaseHubTransaction(scriptUrl, true, null);
        ResponseBase response = new ResponseBase();
        response.transaction = transaction;
        response.requestToken = requestToken;
        response.script = script;
        ActivityView.Show(Locale.Strings.resetThemeInventory);
        transaction.callback = delegate (DatabaseHubTransaction t)
        {
            ActivityView.Hide();
            transaction = null;

            response.ParseTransaction(t);
            t.Dispose();
            if (callback != null)
            {
                callback(response);
            }
        };
        DatabaseHubWorker.Enqueue(transaction);
    }
    #endregion
}
