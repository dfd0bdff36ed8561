/*
 * Opens a single shop dialog that lists what one shop category sells and runs the matching
 * purchase when an entry is confirmed. The category can be currency conversions, theme skins with
 * sorting and paging, or store in-app products. The static Show overloads pick the category, look
 * up its conversions and pass them to _Instantiate, which replaces any open instance and fills its
 * fields before Start and Init build the item list. Each item's confirm callback leads back into a
 * conversion exchange, a skin product purchase, or a store purchase followed by a server redeem.
 * Busy flags combined in Processing block reopening, closing and new purchases while any exchange,
 * store query, purchase, restore or redeem is in flight. Theme page and sort order live in static
 * fields, so rebuilding the dialog through Show keeps them.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

/// <summary>
/// Only one instance is tracked at a time in _instance; opening another through Show closes the
/// current one first.
/// </summary>
public class ShopDialogNewUI : MonoBehaviour
{
    /// <summary>
    /// Scaled to zero in Awake and set to full size by _Instantiate when no popup animation is
    /// requested, so the content is not seen before opening starts.
    /// </summary>
    public GameObject root;

    //animation, TweenScale
    public TweenScale tweenScale;

    /// <summary>
    /// Given the first camera tagged uGUICamera and the UI sorting layer by _Instantiate, when such
    /// a camera exists.
    /// </summary>
    public Canvas canvas;

    public Button gemShopButton;
    public Button coinShopButton;
    public Button themeShopButton;
    public Button vipShopButton;
    public Button itemShopButton;

    public Text shopTitle;

    public Button backButton;

    //simple shop item(unlock thap point) prefab, ShopItemNewUI
    public GameObject easyShopItem_prefab;

    //free vip shop item prefab, ShopFreeVIPItemNewUI
    public ShopFreeVIPItemNewUI freeVipItem_prefab;

    //currency widget (gem) prefab, CurrencyWidgetNewUI
    public CurrencyWidgetNewUI currencyWidgetGem_prefab;

    //currency widget (coin) prefab, CurrencyWidgetNewUI
    public CurrencyWidgetNewUI currencyWidgetCoin_prefab;

    //currency widget (vip) prefab, CurrencyWidgetNewUI
    public CurrencyWidgetNewUI currencyWidgetVIP_prefab;

    /// <summary>
    /// Shown only in the Skins shop; its options are filled and its listener attached by
    /// SetupThemeSortingTab.
    /// </summary>
    public Dropdown themeSortingDropdown;

    //shop menu page
    public GameObject menuRoot;

    //shop item page
    public GameObject itemRoot;

    //shop icon (top left corner), use it after set shopType
    public Image shopIcon;

    //shop name label(top left corner), use it after set shopType
    public Text nameLabel;

    //shop description label(top left corner), use it after set shopType
    public Text descriptionLabel;

    //recover button, set it inactive while no restoration needed
    public GameObject recoverButtonRoot;

    /// <summary>
    /// sfx_menu is played by PlayMenuSFX at the end of Init, and sfx_success by PlaySuccessSFX
    /// after a successful exchange or redeem.
    /// </summary>
    public AudioClip sfx_menu;
    public AudioClip sfx_confirm;
    public AudioClip sfx_success;

    /// <summary>
    /// The three theme layouts are switched on by UpdateThemeUI, which only the Skins branch of
    /// InitializeShopItems calls.
    /// </summary>
    public GameObject themeOwnedLayout;
    public GameObject themeFavouritedLayout;
    public GameObject themePageLayout;
    public Text themeOwnedAmount;
    public Text themeFavouritedAmount;
    public Text themePageNumber;
    /// <summary>
    /// Counts owned skins across the whole sorted list, not just the visible page, and is raised by
    /// OnThemeBought after a purchase.
    /// </summary>
    private int themeOwnedTotal = 0;
    /// <summary>
    /// Number of theme pages, at least 1; ClickThemeNext stops at themeTotalPage - 1.
    /// </summary>
    private int themeTotalPage = 0;
    /// <summary>
    /// Skins per page, used to compute themeTotalPage; the page slice in InitializeShopItems uses
    /// the same value written as 8.
    /// </summary>
    private const int MAX_THEME_AMOUNT = 8; 
    // For VIP info icon (appear at IAP scene)
    public GameObject vipInfoButton;

    /// <summary>
    /// Shown by InitializeShopItems only for the Items shop.
    /// </summary>
    public GameObject itemInfoButton;

    /// <summary>
    /// Prefab instantiated by ShowVIPBenefit each time it is called; itemInfoDialog below is used
    /// the same way by ShowItemBenefit.
    /// </summary>
    public InfoDialogNewUI vipInfoDialog;

    public ItemInfoDialogNewUI itemInfoDialog;

    //Onboarding tutorial
    public GameObject tutorialPanel;

    //dynamically created item
    private List<GameObject> allitems;
    /// <summary>
    /// items holds only the ShopItemNewUI entries that take part in UpdateUI, ValidateItemList and
    /// purchase refreshes; allitems also holds the free VIP entry and is what Close destroys.
    /// </summary>
    private List<ShopItemNewUI> items;

    //data passed by setup function        
    internal Action onClosed;

    /// <summary>
    /// Set by _Instantiate right after the dialog is created, before Start runs, then read by Init
    /// and by every item it creates.
    /// </summary>
    internal EasyShopType shopType;
    /// <summary>
    /// Null for IAP, VIP and Skins shops; for every other type Show only reaches _Instantiate with
    /// a non-empty array, and Init closes the dialog if it is empty anyway.
    /// </summary>
    private Conversion[] conversions;
    /// <summary>
    /// Never null after _Instantiate, which creates a fresh session when none is passed; its
    /// purchase counters decide in CloseCall whether PreGameDialog restarts.
    /// </summary>
    internal EasyShopSession session;

    //Free VIP arrow flag
    private static bool showFreeVIPArrow = false;


    //flag, to disable user interaction
    private bool init;

    // For themeShop Select Order;
    private static int themeCurrentPage = 0;
    /// <summary>
    /// themeCurrentPage and orderSelected are static so they survive the close-and-recreate that
    /// page arrows and the sort dropdown trigger through Show; Show overwrites both on every call,
    /// so any other caller resets them to page 0 and the default order.
    /// </summary>
    private static string orderSelected = "";
    /// <summary>
    /// These labels are both the dropdown option texts and the values compared against
    /// orderSelected, so the option text read back in OnDropDownValueChange selects the same branch
    /// in SetupThemeSortingTab.
    /// </summary>
    private string orderNewRelease = "NEW RELEASE";
    private string orderRarity = "RARITY";
    private string orderFree = "FREE";
    private string orderVIP = "VIP";
    private string orderOwned = "OWNED";
    private string orderFavourite = "FAVOURITES";
    /// <summary>
    /// Filled from empty on each new instance by SetupThemeSortingTab; its index order must match
    /// the dropdown values 0 to 5 set there.
    /// </summary>
    private List<Dropdown.OptionData> dropdownList = new List<Dropdown.OptionData>();
    private List<ConversionKey> addedCurrency = new List<ConversionKey>();

    //IAP transaction handling
    private TPShopBase tpshop;

    /// <summary>
    /// Each of these three flags feeds Processing; while any is true the dialog will not close and
    /// no other purchase, exchange or restore starts.
    /// </summary>
    private bool restoringIAP;      //recover
    private bool purchasingIAP;     //purchase and redeem
    private bool queryingIAP;       //initial query for products

    //redeem responce for managing redundant callback
    private DatabaseHubTransaction redeem;
    /// <summary>
    /// Counted on every failed redeem callback for the pending transaction and reset on a
    /// successful redeem whose notNeedRestore is not true.
    /// </summary>
    private int redeemErrorCount;   //error count on callback
    /// <summary>
    /// Set when a redeem fails during a purchase; cleared on such a successful redeem and at the
    /// end of a restore run.
    /// </summary>
    private bool redeemError;       //error occured in reedem

    //recover
    private int restoredCount;
    /// <summary>
    /// When true, a restore shows a spinner without text and skips the nothing-to-recover message;
    /// it is reset to false when a restore run finishes.
    /// </summary>
    private bool silentRecover;

    //single tone object
    static private ShopDialogNewUI _instance = null;
    /// <summary>
    /// Records that the open used the tween, so AnimateClose can play it backwards; otherwise it
    /// swaps the tween ends first.
    /// </summary>
    private bool isAnimiatePopup = false;

    ////////////////////////////////////////////
    // ARROW IMAGES 

    public Image arrowRight;
    public Image arrowRightBG;
    public Image arrowLeft;
    public Image arrowLeftBG;

    /// <summary>
    /// Read-only view of shopType for other components.
    /// </summary>
    public EasyShopType ShopType
    {
        get
        {
            return shopType;
        }
    }

    ////////////////////////////////////////////

    public void SendAnalytic(EasyShopType shopType, string action, string shopItem = null)
    {
        // Each call logs both an event and a screen view for the shop type, with the optional item
        // id.
        MeldaniaAnalyticsTagManager.TrackEventEasyShopType(shopType, action, shopItem);
        MeldaniaAnalyticsTagManager.TrackScreenEasyShopType(shopType, shopItem);
    }

    //static public function to instantiate this dialog
    static public void Show(ConversionKey conversionKey, Action onClose = null)
    {
        // Maps a currency to the shop that sells it: ThapPoint opens the IAP store, VIP the VIP
        // store, effector currencies the Upgrades shop and the rest their own shops; each call
        // turns off the arrow flag and the popup animation.
        if (conversionKey == ConversionKey.ThapPoint)
        {
            Show(EasyShopType.IAP, onClose, null, false, false);
        }

        if (conversionKey == ConversionKey.VIP)
        {
            Show(EasyShopType.VIP, onClose, null, false, false);
        }
        else if (conversionKey == ConversionKey.ThapCoin)
        {
            Show(EasyShopType.ThapPoint_ThapCoin, onClose, null, false, false);
        }
        else if (conversionKey == ConversionKey.TmTicket)
        {
            // ThapPoint_TmTicket passes Show, but Init closes that shop right away.
            Show(EasyShopType.ThapPoint_TmTicket, onClose, null, false, false);
        }
        else if (CurrencyHelper.IsEffector(conversionKey))
        {
            Show(EasyShopType.Upgrades, onClose, null, false, false);
        }
        else if (conversionKey == ConversionKey.Egg)
        {
            Show(EasyShopType.Egg, onClose, null, false, false);
        }
        else if (conversionKey == ConversionKey.Stardust)
        {
            Show(EasyShopType.Stardust, onClose, null, false, false);
        }
        else if (conversionKey == ConversionKey.Gacha)
        {
            Show(EasyShopType.GuardianGacha, onClose, null, false, false);
        }
    }

    /// <summary>
    /// popupAnimate false makes the dialog appear at full scale at once; page and order only matter
    /// for the Skins shop.
    /// </summary>
    static public void Show(EasyShopType shopType, Action onClose = null, EasyShopSession session = null, bool _showFreeVIPArrow = false, bool popupAnimate = true, int page = 0, string order = "")
    {
        // These static values are written before any early return, so even a call that opens
        // nothing changes the arrow flag, theme page and sort order for the next dialog.
        showFreeVIPArrow = _showFreeVIPArrow;
        themeCurrentPage = page;
        orderSelected = order;

        // None opens nothing, and the onClose callback is not invoked.
        if (shopType == EasyShopType.None)
        {
            return;
        }

        // While the current dialog is busy, the request is dropped rather than queued, and the
        // busy dialog stays open.
        if (_instance != null && _instance.Processing)
        {
            return;
        }

        //transform to VIP
        if (shopType == EasyShopType.ThapPoint_VIP)
        {
            // ThapPoint_VIP is served by the VIP store, so it never reaches the underscore-split
            // lookup below.
            shopType = EasyShopType.VIP;
        }

        Conversion[] conversions = null;

        if (shopType == EasyShopType.IAP)
        {
            //conversion, not used
        }
        else if (shopType == EasyShopType.VIP)
        {
            //conversion, not used
        }
        else if (shopType == EasyShopType.Upgrades)
        {
            // Upgrades are conversions flagged as in-game, permanent and shown in the upgrade
            // shop; an empty result opens nothing.
            conversions = ConversionsTable.Instance.GetConversionsWithActiveAttribute(new string[] { "IsInGameItem", "IsPermanent", "ShowInUpgradeShop" });
            if (conversions.Length == 0)
            {
                return;
            }
        }
        else if (shopType == EasyShopType.Items)
        {
            //find all conversion for ingame item by attribute
            Conversion[] all = ConversionsTable.Instance.GetConversionsWithActiveAttribute(new string[] { "IsInGameItem" });
            // Items keeps the in-game conversions whose IsPermanent is false, leaving permanent
            // ones to the Upgrades shop.
            List<Conversion> filted = new List<Conversion>();
            //filt out permenant ones
            foreach (Conversion c in all)
            {
                if (!c.IsPermanent)
                {
                    filted.Add(c);
                }
            }
            conversions = filted.ToArray();
            if (conversions.Length == 0)
            {
                return;
            }
        }
        else if (shopType == EasyShopType.Skins)
        {
            //Skins conversion, not used
        }
        else if (shopType == EasyShopType.Egg)
        {
            // The Egg, GuardianGacha and Stardust shops list every conversion whose output is that
            // currency, and open nothing when there is none.
            conversions = ConversionsTable.Instance.GetConversionsOfOutput(ConversionKey.Egg);
            if (conversions.Length == 0)
            {
                return;
            }
        }
        else if (shopType == EasyShopType.GuardianGacha)
        {
            conversions = ConversionsTable.Instance.GetConversionsOfOutput(ConversionKey.Gacha);
            if (conversions.Length == 0)
            {
                return;
            }
        }
        else if (shopType == EasyShopType.Stardust)
        {
            conversions = ConversionsTable.Instance.GetConversionsOfOutput(ConversionKey.Stardust);
            if (conversions.Length == 0)
            {
                return;
            }
        }
        else
        {
            //find conversion
            string[] labels = shopType.ToString().Split(new char[] { '_' });
            // Other types are named with two parts joined by an underscore: ThapPoint_ThapCoin
            // splits into "ThapPoint" and "ThapCoin", which are passed to GetConversions. A name
            // without exactly one underscore opens nothing.
            if (labels.Length != 2)
            {
                return;
            }
            conversions = ConversionsTable.Instance.GetConversions(labels[0], labels[1]);
            if (conversions.Length == 0)
            {
                return;
            }
        }

        // Reached only with a type that passed its checks; conversions stays null for IAP, VIP and
        // Skins.
        _Instantiate(shopType, conversions, onClose, session, popupAnimate);
    }

    void Awake()
    {
        // Close is registered with the hardware back handler for this dialog's lifetime and
        // unregistered in OnDestroy.
        HardwareBack.Register(Close, -2);

        //disable recover button until loaded
        recoverButtonRoot.SetActive(false);

        // Starts at zero scale so nothing shows until the popup tween runs or _Instantiate sets
        // full scale.
        root.transform.localScale = new Vector3(0, 0, 1);
    }

    // Use this for initialization
    void Start()
    {
        SetLocaleText();

        // A pending database transaction delays Init: a loading view is shown, and Update calls
        // Init once the transaction is gone.
        if (DatabaseHubWorker.HasTransaction)
        {
            ActivityView.Show(Locale.Strings.loading);
        }
        else
        {
            Init();
        }

        // Names the method the tween calls when the opening tween finishes; AnimateClose replaces
        // it with AnimateCloseDone.
        tweenScale.callWhenFinished = "AnimateOpenDone";
    }

    void SetLocaleText()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (!init)
        {
            // Polled every frame until Init runs; after that the init flag skips the check.
            if (!DatabaseHubWorker.HasTransaction)
            {
                ActivityView.Hide();
                Init();
            }
        }
    }

    void Init()
    {
        if (init)
        {
            return;
        }
        // init is set before the checks below because Processing reports busy while init is false,
        // and Close returns early when busy; setting it later would leave these early closes doing
        // nothing.
        init = true;

        if (shopType == EasyShopType.None)
        {
            Close();
            return;
        }
        //earsy mode checker
        if (shopType != EasyShopType.IAP && shopType != EasyShopType.VIP && shopType != EasyShopType.Skins)
        {
            // Every shop except IAP, VIP and Skins needs at least one conversion to show anything.
            if (conversions == null || conversions.Length == 0)
            {
                Close();
                return;
            }
        }

        //thapster mode checker
        if (shopType == EasyShopType.ThapPoint_TmTicket)
        {
            Close();
            return;
        }

        // The recover button is only offered for store shops on iPhone when IAPHistory reports
        // unfinished purchases; ShowIncompletedRedeemWarning and the end of a restore can change
        // it later.
        if ((shopType == EasyShopType.VIP || shopType == EasyShopType.IAP) && Application.platform == RuntimePlatform.IPhonePlayer && IAPHistory.HasHistory)
        {
            recoverButtonRoot.SetActive(true);
        }
        else
        {
            recoverButtonRoot.SetActive(false);
        }

        // Each menu entry under menuRoot is given this dialog and the current shop type.
        ShopMenuItemNewUI[] menuitems = menuRoot.GetComponentsInChildren<ShopMenuItemNewUI>();
        foreach (ShopMenuItemNewUI item in menuitems)
        {
            item.Setup(this, shopType);
        }

        nameLabel.text = EasyShopHelper.GetShopDisplayName(shopType);
        descriptionLabel.text = EasyShopHelper.GetShopDisplayDescription(shopType);
        // shopIcon is optional; a missing icon only skips the sprite.
        if (shopIcon != null)
        {
            shopIcon.sprite = GlobalManager.instance.GetSprite(EasyShopHelper.GetShopIconSpriteName(shopType));
            shopIcon.SetNativeSize();
        }

        // Items are built before the menu sound and the ShowDialog analytics event.
        InitializeShopItems();
        PlayMenuSFX();

        SendAnalytic(shopType, "ShowDialog");
    }

    void OnDestroy()
    {
        // Mirrors the registration in Awake and hides any loading view the dialog left shown.
        HardwareBack.Unregister(Close);

        ActivityView.Hide();
    }

    public void UpdateThemeUI()
    {
        themeFavouritedLayout.SetActive(true);
        themeOwnedLayout.SetActive(true);
        themePageLayout.SetActive(true);

        // Page text is one-based: themeCurrentPage 0 with 3 pages reads "1/3". The favourite count
        // is the number of stored keys starting with Skin_Fav_, shown against the
        // MaxFavoritedTheme game value.
        themePageNumber.text = (themeCurrentPage + 1) + "/" + themeTotalPage;
        themeFavouritedAmount.text = PlayerPrefSettings.GetKeysWithPrefix("Skin_Fav_").Length + "/" + GameVarsTable.Instance.GetValueInt("MaxFavoritedTheme");
        themeOwnedAmount.text = themeOwnedTotal + "";
    }

    public void OnThemeBought()
    {
        // Only the owned counter changes; page text, favourite text and the bought item's own
        // icons are not refreshed here.
        themeOwnedTotal += 1;

        themeOwnedAmount.text = themeOwnedTotal + "";
    }

    void InitializeShopItems()
    {
        allitems = new List<GameObject>();
        items = new List<ShopItemNewUI>();

        //Setup shop items
        if (shopType == EasyShopType.IAP)
        {
            // IAP and VIP shops add a store component to this object, and their list is filled
            // later by ProductQueried.
            tpshop = gameObject.AddComponent<TPShop_Unity>();
            InitializeIAP();
        }
        else if (shopType == EasyShopType.VIP)
        {
            vipInfoButton.SetActive(true);
            tpshop = gameObject.AddComponent<TPShop_Unity>();
            InitializeIAP();
        }
        else if (shopType == EasyShopType.Skins)
        {
            // Skins are sorted by SetupThemeSortingTab before paging, so each page is a slice of
            // the sorted list.
            List<DdbItem> skins = ProductsTable.Instance.GetSkinProducts(false, true, false, true);
            //by new release, rarity

            SetupThemeSortingTab(ref skins);

            // Paging example: 17 skins give (17 + 7) / 8 = 3 pages, and page 2 starts at index 16
            // and shows just that one skin; no skins still give one page.
            int start = themeCurrentPage * 8;
            themeTotalPage = Mathf.Max(1, (skins.Count + MAX_THEME_AMOUNT - 1) / MAX_THEME_AMOUNT);

            // Ownership is counted over every skin, not just the current page.
            for (int i = 0; i < skins.Count; i++)
            {
                if (InventoryTable.Instance.HasProduct(skins[i].GetHashKey()))
                {
                    themeOwnedTotal++;
                }
            }

            themeSortingDropdown.gameObject.SetActive(true);

            currencyWidgetGem_prefab.gameObject.SetActive(true);
            currencyWidgetCoin_prefab.gameObject.SetActive(true);
            for (int i = start; i < skins.Count && i < start + 8; i++)
            {
                AddItem(skins[i]);
            }

            UpdateThemeUI();
            
            OnItemsReady();
        }
        else
        {
            if (conversions != null)
            {
                // Conversions are filtered and sorted, handed to ItemInfoDialogNewUI for its own
                // item list, then instantiated in that order.
                List<Conversion> conlist = GetSortedConversions(conversions);
                ItemInfoDialogNewUI.SetupItems(conlist);
                for (int i = 0; i < conlist.Count; i++)
                {
                    AddItem(conlist[i]);
                }

                currencyWidgetGem_prefab.gameObject.SetActive(true);
                currencyWidgetCoin_prefab.gameObject.SetActive(true);

                if (shopType == EasyShopType.Items)
                    itemInfoButton.SetActive(true);

                // Runs after all items exist, since it hides duplicates across the whole list.
                ValidateItemList();
                OnItemsReady();
            }
        }
    }

    void SetupThemeSortingTab(ref List<DdbItem> skins)
    {
        // Options are added in the same order as the orderSelected branches below, so dropdown
        // value n matches option n.
        Dropdown.OptionData newRelease = new Dropdown.OptionData(orderNewRelease);
        Dropdown.OptionData rarity = new Dropdown.OptionData(orderRarity);
        Dropdown.OptionData free = new Dropdown.OptionData(orderFree);
        Dropdown.OptionData vip = new Dropdown.OptionData(orderVIP);
        Dropdown.OptionData owned = new Dropdown.OptionData(orderOwned);
        Dropdown.OptionData favourites = new Dropdown.OptionData(orderFavourite);
        dropdownList.Add(newRelease);
        dropdownList.Add(rarity);
        dropdownList.Add(free);
        dropdownList.Add(vip);
        dropdownList.Add(owned);
        dropdownList.Add(favourites);
        themeSortingDropdown.AddOptions(dropdownList);

        // An empty order or NEW RELEASE sorts newest first, with rarity breaking ties; every other
        // order uses its own key first and release date second, and because those keys are 1 or 0,
        // the matching skins come first. An order text that matches no option leaves the list
        // unsorted and the dropdown value as it was.
        if (orderSelected.Equals(orderNewRelease) || string.IsNullOrEmpty(orderSelected))
        {
            skins = skins.OrderByDescending(OrderByNewRelease).ThenByDescending(OrderByRarity).ToList();
            themeSortingDropdown.value = 0;
        }
        else if (orderSelected.Equals(orderRarity))
        {
            skins = skins.OrderByDescending(OrderByRarity).ThenByDescending(OrderByNewRelease).ToList();
            themeSortingDropdown.value = 1;
        }
        else if (orderSelected.Equals(orderFree))
        {
            skins = skins.OrderByDescending(OrderByFree).ThenByDescending(OrderByNewRelease).ToList();
            themeSortingDropdown.value = 2;
        }
        else if (orderSelected.Equals(orderVIP))
        {
            skins = skins.OrderByDescending(OrderByFreeVIP).ThenByDescending(OrderByNewRelease).ToList();
            themeSortingDropdown.value = 3;
        }
        else if (orderSelected.Equals(orderOwned))
        {
            skins = skins.OrderByDescending(OrderByOwned).ThenByDescending(OrderByNewRelease).ToList();
            themeSortingDropdown.value = 4;
        }
        else if (orderSelected.Equals(orderFavourite))
        {
            skins = skins.OrderByDescending(OrderByFavourite).ThenByDescending(OrderByNewRelease).ToList();
            themeSortingDropdown.value = 5;
        }

        // The listener is attached after the initial value is set, so selecting the stored order
        // does not fire OnDropDownValueChange and reopen the dialog.
        themeSortingDropdown.onValueChanged.AddListener(delegate 
        {
            OnDropDownValueChange(themeSortingDropdown);
        });
    }

    void OnDropDownValueChange(Dropdown target)
    {
        // The option text becomes the new order, then the dialog is rebuilt through Show on the
        // same page with the current onClosed, which _Instantiate hands to the new instance
        // without firing it.
        orderSelected = dropdownList[target.value].text;
        Show(EasyShopType.Skins, onClosed, null, false, false, themeCurrentPage, orderSelected);
    }

    void MoveToFrontIndex(List<Dropdown.OptionData> dropdownList, int targetIndex)
    {
    }

    public void ClickThemePrev()
    {
        // Moves one page back and rebuilds the dialog; on the first page nothing happens, not even
        // the sound.
        if (themeCurrentPage > 0)
        {
            GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonArrow);
            themeCurrentPage--;
            Show(EasyShopType.Skins, onClosed, null, false, false, themeCurrentPage, orderSelected);
        }
    }

    public void ClickThemeNext()
    {
        // Moves one page forward, up to themeTotalPage - 1, and rebuilds the dialog.
        if (themeCurrentPage < (themeTotalPage - 1))
        {
            GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonArrow);
            themeCurrentPage++;
            Show(EasyShopType.Skins, onClosed, null, false, false, themeCurrentPage, orderSelected);
        }
    }

    //hide upgrade item which have next version purchased
    void ValidateItemList()
    {
        // Only upgraded items are considered. Each one hides every other upgraded item with the
        // same output and then shows itself, so with A before B sharing an output, A hides B, then
        // B hides A and shows itself: the last such item in list order stays visible.
        foreach (ShopItemNewUI item in items)
        {
            if (!item.IsUpgraded)
            {
                continue;
            }

            // Refreshes the item's display before the visibility pass.
            item.UpdateUI();

            foreach (ShopItemNewUI another in items)
            {
                if (item == another)
                {
                    continue;
                }

                if (!another.IsUpgraded)
                {
                    continue;
                }

                if (item.conversion.Output == another.conversion.Output)
                {
                    another.gameObject.SetActive(false);
                }
            }

            item.gameObject.SetActive(true);
        }
    }

    void OnItemsReady()
    {
    }

    //upgrade -> first number to order list
    //item -> 1st number is item slot, 2nd number is unlock key, 3rd number is rank, used to group upgrade item
    List<Conversion> GetSortedConversions(Conversion[] conversions)
    {
        //grab non thapster items
        List<Conversion> sorted = new List<Conversion>();
        // Conversions whose input or output is a ThapsterModeOnly currency are left out.
        foreach (Conversion c in conversions)
        {
            if (CurrencyHelper.IsThapsterModeOnly(c.Input.conversionKey) || CurrencyHelper.IsThapsterModeOnly(c.Output.conversionKey))
            {
                continue;
            }
            sorted.Add(c);
        }

        //just use string compare to sort
        sorted.Sort((Conversion a, Conversion b) =>
        {
            string aname;
            string bname;

            // Keys are compared as strings, so numbers are padded to two digits: output 5 becomes
            // "05" and sorts before "12". For Items the key is output, input and the first trigger
            // value, or 0 when there is none, for example "12 03 00", grouping by output and then
            // input. Upgrades use the output number alone and other shops the table hash key.
            if (shopType == EasyShopType.Upgrades)
            {
                aname = ((int)a.Output.conversionKey).ToString("00");
                bname = ((int)b.Output.conversionKey).ToString("00");
            }
            else if (shopType == EasyShopType.Items)
            {
                aname = ((int)a.Output.conversionKey).ToString("00") + " " + ((int)a.Input.conversionKey).ToString("00") + " " + a.Output.triggers.GetValueOrDefault((DerpInt)0).ToString("00");
                bname = ((int)b.Output.conversionKey).ToString("00") + " " + ((int)b.Input.conversionKey).ToString("00") + " " + b.Output.triggers.GetValueOrDefault((DerpInt)0).ToString("00");
            }
            else
            {
                aname = a.TableHashKey;
                bname = b.TableHashKey;
            }

            // List.Sort is not stable, so conversions with equal keys may appear in any order.
            return aname.CompareTo(bname);
        });

        return sorted;
    }

    void AddItem(Conversion conversion)
    {
        GameObject itemo = Instantiate(easyShopItem_prefab);
        //sort by display name
        if (shopType == EasyShopType.Upgrades)
        {
            // The object name repeats the sort key used in GetSortedConversions.
            itemo.name = ((int)conversion.Output.conversionKey).ToString("00");
        }
        else if (shopType == EasyShopType.Items)
        {
            itemo.name = ((int)conversion.Output.conversionKey).ToString("00") + " " + ((int)conversion.Input.conversionKey).ToString("00") + " " + conversion.Output.triggers.GetValueOrDefault((DerpInt)0).ToString("00");
        }
        else
        {
            itemo.name = conversion.TableHashKey;
        }
        // Each item is parented to itemRoot with reset position and unit scale.
        itemo.transform.SetParent(itemRoot.transform);
        itemo.transform.localPosition = Vector3.zero;
        itemo.transform.localScale = Vector3.one;
        ShopItemNewUI item = itemo.GetComponent<ShopItemNewUI>();
        item.dialog = this;
        item.shopType = shopType;
        item.conversion = conversion;
        // Every item routes confirmation back to EasyShopItemConfirmCallback, which chooses the
        // purchase path from the fields set here.
        item.confirmCallback = EasyShopItemConfirmCallback;
        items.Add(item);
        allitems.Add(item.gameObject);
    }

    void AddItem(int index, ref IAPProductInfo iap)
    {
        GameObject itemo = Instantiate(easyShopItem_prefab);        
        itemo.name = iap.productId;
        itemo.transform.SetParent(itemRoot.transform);
        itemo.transform.localPosition = Vector3.zero;
        itemo.transform.localScale = Vector3.one;
        ShopItemNewUI item = itemo.GetComponent<ShopItemNewUI>();
        item.dialog = this;
        item.shopType = shopType;
        // useiap and iapIndex mark the entry as a store product; the index is the running count
        // from ProductQueried.
        item.useiap = true;
        item.iapIndex = index;
        item.iap = iap;
        item.confirmCallback = EasyShopItemConfirmCallback;
        items.Add(item);
        allitems.Add(item.gameObject);

        // Store items also switch on the currency widget for what they grant.
        if (iap.isThapPoint)
        {
            currencyWidgetGem_prefab.gameObject.SetActive(true);
        }

        if (iap.isVIP)
        {
            currencyWidgetVIP_prefab.gameObject.SetActive(true);
        }
    }

    void AddFreeVIPItem()
    {
        ShopFreeVIPItemNewUI freeVipItem = Instantiate(freeVipItem_prefab);
        // The free VIP entry goes into allitems only, so Close destroys it, but UpdateUI,
        // ValidateItemList and the confirm callback never see it.
        freeVipItem.name = "0_freevip";
        freeVipItem.transform.SetParent(itemRoot.transform);
        freeVipItem.transform.localPosition = Vector3.zero;
        freeVipItem.transform.localScale = Vector3.one;

        allitems.Add(freeVipItem.gameObject);
    }

    void AddItem(DdbItem skin)
    {
        GameObject itemo = GameObject.Instantiate(easyShopItem_prefab);
        itemo.name = skin.GetHashKey();
        itemo.transform.SetParent(itemRoot.transform);
        itemo.transform.localPosition = Vector3.zero;
        itemo.transform.localScale = Vector3.one;
        ShopItemNewUI item = itemo.GetComponent<ShopItemNewUI>();
        item.dialog = this;
        item.shopType = shopType;
        // A non-empty skinProductId is what sends confirmation to ExecuteProductPurchase.
        item.skinProductId = skin.GetHashKey();
        item.confirmCallback = EasyShopItemConfirmCallback;

        bool theIsOwned = InventoryTable.Instance.HasProduct(skin.GetHashKey());
        
        bool theIsFree = ProductsTable.Instance.IsFreeSkin(skin.GetHashKey());
        bool theIsFreeVIP = ProductsTable.Instance.IsFreeSkinForVIPOnly(skin.GetHashKey());
        Theme t = Theme.Get(skin.GetHashKey());
        
        // The detail badge shows one label by priority: fragment exchange info first, then VIP
        // ONLY, then OWNED, then FREE. A paid, unowned theme without fragment exchange shows no
        // badge.
        if (theIsOwned || theIsFree || theIsFreeVIP || t.IsFragmentExchangable)
        {
            item.themeDetail.gameObject.SetActive(true);
            if (t.IsFragmentExchangable)
            {
                item.themeDetail.SetupForThemeFragment(t.Rarity, t.Fragment);
            }
            else if (theIsFreeVIP)
            {
                item.themeDetail.SetupForText("VIP ONLY", ColorPicker.GetColor(ColorPickerIndex.A, ColorPickerIndex.B));
            }
            else if (theIsOwned)
            {
                item.themeDetail.SetupForText("OWNED", ColorPicker.GetColor(ColorPickerIndex.A, ColorPickerIndex.C));
            }
            else
            {
                item.themeDetail.SetupForText("FREE", ColorPicker.GetColor(ColorPickerIndex.A, ColorPickerIndex.C));
            }
        }
        
        // Only themes the player owns or can get for free show their favourite state.
        if (theIsOwned || theIsFree || theIsFreeVIP)
        {
            item.CheckFavourite(ShopNewUIHelper.IsThemeFavorite(skin.GetHashKey()));
        }
        
        if (theIsOwned)
        {
            item.ownedIcon.SetActive(true);
        }

        if (theIsFreeVIP)
        {
            item.vipIcon.SetActive(true);
        }
        
        // The ability icon appears when the skin has at least one ability.
        if (ProductsTable.Instance.GetSkinAbilities(skin.GetHashKey()).Length > 0)
        {
            item.abilityIcon.SetActive(true);
        }

        items.Add(item);
        allitems.Add(item.gameObject);
    }

    void CloseCall()
    {
        // onClosed is fired and cleared here so Close does not fire it a second time.
        if (onClosed != null)
        {
            onClosed();
            onClosed = null;
        }

        // Read before Close runs: any successful upgrade or item purchase in this session triggers
        // PreGameDialog.TryRestart after closing.
        bool reset = session.successUpgradePurchaseCount > 0 || session.successItemPurchaseCount > 0;

        SendAnalytic(shopType, "CloseClick");

        Close();

        //reset
        if (reset)
        {
            PreGameDialog.TryRestart();
        }
    }

    public void ShowVIPBenefit()
    {
        Instantiate(vipInfoDialog);
    }

    public void ShowItemBenefit()
    {
        Instantiate(itemInfoDialog);
    }

    void EasyShopItemConfirmCallback(ShopItemNewUI item, int repeat)
    {
        // Store products take priority, then skins, and anything else is treated as a conversion
        // bought repeat times.
        if (item.useiap)
        {
            ExecuteIAP(item.iap.productId);
        }
        else if (!string.IsNullOrEmpty(item.skinProductId))
        {
            ExecuteProductPurchase(item);
        }
        else
        {
            ExecuteConversion(item, repeat);
        }
    }

    void ExecuteConversion(ShopItemNewUI item, int repeat)
    {
        //is verification needed?
        if (Processing)
        {
            return;
        }

        // Skipped while the dialog is busy; otherwise a spinner shows until the exchange callback
        // returns.
        ActivityView.Show("Purchasing...");
        CurrencyExchange.Exchange(item.conversion, repeat, (CurrencyExchangeResponse r) =>
        {
            ActivityView.Hide();

            if (r.error)
            {
                // On failure the server message, if any, is appended, and confirming the message
                // box closes the dialog.
                SendAnalytic(shopType, "ItemPurchaseFail", item.conversion.TableHashKey);

                string msg = Locale.Strings.EasyShopDialog_Error;
                if (!string.IsNullOrEmpty(r.errorMessage))
                {
                    msg = msg + "\n" + r.errorMessage;
                }

                MsgBox.OK(Locale.Strings.error, msg, Close);
            }
            else
            {
                SendAnalytic(shopType, "ItemPurchaseSuccess", item.conversion.TableHashKey);

                // On success every item and currency widget is refreshed so prices and owned
                // states match the new balances.
                foreach (ShopItemNewUI i in items)
                {
                    i.UpdateUI();
                }

                CurrencyWidgetNewUI.SyncAllWidgets();
                CurrencyAmountNewUI.SyncAllWidgets();                

                PlaySuccessSFX();
                string msgin = Locale.Strings.EasyShopDialog_BuySuccessMessage;
                // amount is the total granted: OutputValue 100 bought 3 times gives 300, and a
                // total above 1 asks for the plural display name.
                int amount = item.conversion.OutputValue * repeat;
                string label = CurrencyHelper.GetDisplayName(item.conversion.Output, false, amount > 1);

                // These analytics amounts are the per-unit InputValue and OutputValue, not
                // multiplied by repeat, and stay 0 when a value is not positive.
                long thapPointAmount = 0;
                long thapCoinAmount = 0;

                if (item.conversion.InputValue > 0)
                {
                    thapPointAmount = item.conversion.InputValue;
                }

                if (item.conversion.OutputValue > 0)
                {
                    thapCoinAmount = item.conversion.OutputValue;
                }                

                if (item.conversion.Output.conversionKey == ConversionKey.VIP)
                {
                    // VIP labels use the VIPHelper time text; the purchase-days event gets amount
                    // / 24 with integer division, so 168 reports 7 and 30 reports 1.
                    label = VIPHelper.ToVIPTimeString(amount) + " VIP";

                    MeldaniaAnalyticsTagManager.TrackEventGemSpentVIP(thapPointAmount);

                    MeldaniaAnalyticsTagManager.TrackEventVIPPurchaseDays(amount / 24);
                }
                else
                {
                    // The count prefix is only added for repeated buys, formatted with group
                    // separators by n0.
                    if (repeat > 1)
                    {
                        label = amount.ToString("n0") + " " + label;
                    }

                    if (item.conversion.Output.conversionKey == ConversionKey.ThapCoin)
                    {
                        MeldaniaAnalyticsTagManager.TrackEventGemToCoin(thapPointAmount);
                        MeldaniaAnalyticsTagManager.TrackEventCoinEarnedAmout(thapCoinAmount);
                    }
                    else if (shopType == EasyShopType.Items)
                    {
                        //gem-coin spent, by conversionId, once per conversion
                        //gem to coin, buy item
                        MeldaniaAnalyticsTagManager.TrackEventGemCoinSpent(item, thapPointAmount);

                        //item purchase,  by conversionId, for each purchase
                        MeldaniaAnalyticsTagManager.TrackEventItemPurchase(item, thapCoinAmount, "EasyShop_Item");
                    }
                    else if (shopType == EasyShopType.Upgrades)
                    {
                    }
                    else if (shopType == EasyShopType.Stardust)
                    {
                        // Stardust, Egg and GuardianGacha events name the spent currency Coin or
                        // Gem from the input key; any other input is reported as "none currency",
                        // or "free" for gacha.
                        string currencyType = "";
                        if (item.conversion.Input.conversionKey == ConversionKey.ThapCoin)
                        {
                            currencyType = "Coin";
                        }
                        else if (item.conversion.Input.conversionKey == ConversionKey.ThapPoint)
                        {
                            currencyType = "Gem";
                        }
                        else
                        {
                            currencyType = "none currency";
                        }

                        MeldaniaAnalyticsTagManager.TrackEventCurrencyExchange(currencyType, "Spent", ShopType.ToString().ToLower(), thapPointAmount);
                        MeldaniaAnalyticsTagManager.TrackEventStardust("purchased", "shop", thapCoinAmount, currencyType);
                    }
                    else if (shopType == EasyShopType.Egg)
                    {
                        string currencyType = "";
                        if (item.conversion.Input.conversionKey == ConversionKey.ThapCoin)
                        {
                            currencyType = "Coin";
                        }
                        else if (item.conversion.Input.conversionKey == ConversionKey.ThapPoint)
                        {
                            currencyType = "Gem";
                        }
                        else
                        {
                            currencyType = "none currency";
                        }

                        // The egg name comes from the first trigger value read as a GuardianEgg
                        // id.
                        MeldaniaAnalyticsTagManager.TrackEventCurrencyExchange(currencyType, "Spent", GuardianEgg.Get((int)item.conversion.Output.triggers.Value).Name, thapPointAmount);
                        MeldaniaAnalyticsTagManager.TrackEventEgg("purchased", GuardianEgg.Get((int)item.conversion.Output.triggers.Value).Name, thapCoinAmount, currencyType);
                    }
                    else if (shopType == EasyShopType.GuardianGacha)
                    {
                        string currencyType = "";
                        if (item.conversion.Input.conversionKey == ConversionKey.ThapCoin)
                        {
                            currencyType = "Coin";
                        }
                        else if (item.conversion.Input.conversionKey == ConversionKey.ThapPoint)
                        {
                            currencyType = "Gem";
                        }
                        else
                        {
                            currencyType = "free";
                        }

                        MeldaniaAnalyticsTagManager.TrackEventCurrencyExchange(currencyType, "Spent", EasyShopType.GuardianGacha.ToString(), thapPointAmount);
                    }
                }

                // XXXXX in the localized message is replaced by the label built above.
                msgin = msgin.Replace("XXXXX", label);

                MsgBox.OK(Locale.Strings.success, msgin, null, true);

                // Run again so a newly upgraded item hides its siblings with the same output.
                ValidateItemList();

                // successfulPurchaseCount counts every exchange; the upgrade and item counters
                // feed the restart decision in CloseCall.
                session.successfulPurchaseCount++;

                if (shopType == EasyShopType.Upgrades)
                {
                    session.successUpgradePurchaseCount++;
                }
                else if (shopType == EasyShopType.Items)
                {
                    session.successItemPurchaseCount++;
                }
            }
        }, CurrencyExchange.GenerateTags(CurrencyExchange.ExchangeLocation.Shop));
    }

    void ExecuteProductPurchase(ShopItemNewUI item)
    {
        // Skins with no id or already in the inventory are ignored without any message.
        if (string.IsNullOrEmpty(item.skinProductId))
        {
            return;
        }

        if (InventoryTable.Instance.HasProduct(item.skinProductId))
        {
            return;
        }

        ProductPurchase.Purchase(item.skinProductId, (ProductPurchaseResponse r) =>
        {
        });
    }

    public void PlaySuccessSFX()
    {
        GlobalManager.PlaySFX(sfx_success);
    }

    public void PlayConfirmSFX()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
    }

    public void PlayMenuSFX()
    {
        GlobalManager.PlaySFX(sfx_menu);
    }

    #region /*------Processing Check------*/
    public bool Processing
    {
        get
        {
            // Not being initialized counts as busy, which is why Close does nothing until Init has
            // started.
            return !init || CurrencyExchange.IsTransactioning || queryingIAP || purchasingIAP || restoringIAP || redeem != null;
        }
    }

    /// <summary>
    /// Builds one line per condition that Processing combines, for seeing why the dialog stays
    /// busy.
    /// </summary>
    string processinglog()
    {
        string log = "processinglog";
        log += "\n!init = " + !init;
        log += "\nCurrencyExchange.IsTransactioning = " + CurrencyExchange.IsTransactioning;
        log += "\nqueryingIAP = " + queryingIAP;
        log += "\npurchasingIAP = " + purchasingIAP;
        log += "\nrestoringIAP = " + restoringIAP;
        log += "\nredeem != null = " + (redeem != null);
        return log;
    }
    #endregion

    #region /*------IAB(unity purchase)------*/

    void InitializeIAP()
    {
        // Does nothing without a store component; InitializeShopItems adds one before calling
        // this.
        if (tpshop == null)
        {
            return;
        }

        // A TPShop_Unity is also given the start, redeem, cancel and fail handlers that
        // DoPurchaseAndRedeem uses.
        if (tpshop is TPShop_Unity)
        {
            TPShop_Unity shop = tpshop as TPShop_Unity;
            shop.SetPurchasingCallbacks(Callback_purchaseStarted, RedeemRecursive, Callback_purchaseCanceled, Callback_purchaseFailed);
        }

        ActivityView.Show(Locale.Strings.homeUpdating);
        tpshop.InitializeService((bool initialized, string message) =>
        {
            if (initialized)
            {
                // queryingIAP keeps Processing true until ProductQueried clears it.
                queryingIAP = true;
                tpshop.QueryProducts(IAPTable.Instance.CreateIdList(), ProductQueried);
            }
            else
            {
                ActivityView.Hide();
                // On a failed start the code is shown in brackets in the title; Retry runs
                // InitializeIAP again and Cancel closes the dialog.
                int code = 6022;
                string title = Locale.Strings.clientError;
                string msgs = Locale.Strings.unableToInitIAPPurchase;
                msgs = msgs + "\n" + message;
                msgs = msgs + "\n" + ClientSettings.SupportMessage;
                MsgBox.RetryCancel("[" + code + "] " + title, msgs, InitializeIAP, () =>
                {
                    Close();
                });
            }
        });
    }

    void ProductQueried(List<IAPProductInfo> products, bool recommendRecover)
    {
        queryingIAP = false;
        ActivityView.Hide();

        // The VIP shop always gets the free VIP entry first, even when the product list is null.
        if (shopType == EasyShopType.VIP || shopType == EasyShopType.ThapPoint_VIP)
        {
            AddFreeVIPItem();
        }

        if (products != null)
        {
            // Products are ordered by id with String.Compare before filtering.
            products.Sort(delegate(IAPProductInfo a, IAPProductInfo b) { return String.Compare(a.productId, b.productId); });

            // i counts only products that are added, so store item indices run 0, 1, 2 without
            // gaps.
            int i = 0;
            foreach (IAPProductInfo product in products)
            {
                // The IAP shop keeps only ThapPoint products and the VIP shop only VIP products;
                // the rest are dropped.
                if (shopType == EasyShopType.IAP && product.isThapPoint)
                {
                    IAPProductInfo p = product;
                    AddItem(i++, ref p);
                }
                else if (shopType == EasyShopType.VIP && product.isVIP)
                {
                    IAPProductInfo p = product;
                    AddItem(i++, ref p);
                }
            }
        }

        OnItemsReady();
    }

    void ExecuteIAP(string iapId)
    {
        if (Processing)
        {
            return;
        }

        // A purchase with unfinished history is refused; the player sees a warning and the recover
        // button is enabled.
        if (IAPHistory.HasHistory)
        {
            ShowIncompletedRedeemWarning();
            return;
        }

        DoPurchaseAndRedeem(iapId);
    }

    void DoPurchaseAndRedeem(string productId)
    {
        // purchasingIAP is cleared by the cancel and fail callbacks, by a successful redeem whose
        // notNeedRestore is not true, or by cancelling a failed redeem.
        purchasingIAP = true;
        SendAnalytic(shopType, "IAP_Start", productId);

        // The lambdas bind productId so the cancel and fail handlers can report which product was
        // involved.
        tpshop.Purchase(productId, (DatabaseHubTransaction t) => 
        {
            Callback_purchaseStarted(t, productId);
        }, RedeemRecursive, (string s) => 
        {
            Callback_purchaseCanceled(s, productId);
        }, (string s) => 
        {
            Callback_purchaseFailed(s, productId);
        });
    }

    private void Callback_purchaseStarted(DatabaseHubTransaction t, string productId)
    {
        // Storing the transaction in redeem marks the purchase as pending and lets RedeemCallback
        // ignore responses for any other transaction.
        RedeemStarted(t);
    }

    private void Callback_purchaseCanceled(string s, string productId)
    {
        SendAnalytic(shopType, "IAP_Cancel", productId);
        PurchaseCancelCallback(s);
    }

    private void Callback_purchaseFailed(string s, string productId)
    {
        SendAnalytic(shopType, "IAP_Fail", productId);
        PurchaseFailCallback(s);
    }

    void RedeemRecursive(RedeemResponse response)
    {
        // Retry calls RedeemRecursive with the same response, so RedeemCallback processes that
        // response again rather than sending a new request.
        RedeemCallback(response, () =>
        {
            RedeemRecursive(response);
        });
    }

    void RedeemStarted(DatabaseHubTransaction transaction)
    {
        redeem = transaction;
    }

    void PurchaseCancelCallback(string message)
    {
        // Cancelling clears only the purchase flag and the spinner; no message is shown.
        purchasingIAP = false;
        ActivityView.Hide();
    }

    void ShowIncompletedRedeemWarning()
    {
        string msgs = Locale.Strings.previousPurchaseNotComplete;
        msgs = msgs + "\n" + ClientSettings.SupportMessage;
        // Enabling the recover button gives the player a way to finish the earlier purchase.
        MsgBox.OK(Locale.Strings.warning, msgs);
        recoverButtonRoot.SetActive(true);
    }

    void PurchaseFailCallback(string message)
    {
        purchasingIAP = false;
        ActivityView.Hide();
        // The message template gets the code in place of XXXXX, then the store message and support
        // text are appended.
        int code = 605;
        string title = Locale.Strings.purchaseError;
        string msgs = Locale.Strings.purchaseError_msg;
        msgs = msgs.Replace("XXXXX", code.ToString());
        msgs = msgs + "\n" + message;
        msgs = msgs + "\n" + ClientSettings.SupportMessage;
        MsgBox.OK("[" + code + "] " + title, msgs);
    }

    void RedeemCallback(RedeemResponse response, Action onRetry)
    {
        // Responses for a transaction other than the pending one are ignored, which filters
        // repeated callbacks.
        if (redeem == response.transaction)
        {
            if (response.ok)
            {
                if (response.extensionDays != null)
                {
                    Debug.Log("EXTEND " + response.extensionDays + " " + Locale.Strings.vip_days);
                }

                // With notNeedRestore only the spinner is hidden; the busy flags, widgets and
                // success message are left as they are.
                if (response.notNeedRestore == true)
                {
                    ActivityView.Hide();
                }
                else
                {
                    purchasingIAP = false;
redeemErrorCount = 0;
                    redeemError = false;

                    CurrencyWidgetNewUI.SyncAllWidgets();
                    CurrencyAmountNewUI.SyncAllWidgets();

                    ActivityView.Hide();

                    PlaySuccessSFX();
                    if (response.extensionDays != null)
                    {
                        Debug.Log("EXTEND " + response.extensionDays + " " + Locale.Strings.vip_days);
                    }
                    // Gained ThapPoint takes precedence in the success message; VIP days are shown
                    // only when no ThapPoint gain is reported.
                    if (response.gainThapPoint != null)
                    {
                        string msg0 = Locale.Strings.EasyShopDialog_BuySuccessMessage;                        
                        msg0 = msg0.Replace("XXXXX", response.gainThapPoint + " " + Locale.Strings.TPs);
                        MsgBox.OK(Locale.Strings.success, msg0, null, true);
                    }
                    else if (response.extensionDays != null)
                    {
                        string msg1 = Locale.Strings.EasyShopDialog_BuySuccessMessage;
                        msg1 = msg1.Replace("XXXXX", "VIP " + response.extensionDays + " " + Locale.Strings.vip_days);
                        MsgBox.OK(Locale.Strings.success, msg1, null, true);
                    }
                }

                SendAnalytic(shopType, "Redeem_Success", response.iapid);

                // The store is told the purchase is redeemed, and redeem is cleared, which lets
                // Processing drop if no other flag is set.
                tpshop.ConfirmRedeem(response.iapid);
                redeem = null;
            }
            else
            {
                // A failure during a purchase is remembered in redeemError; redeemErrorCount
                // counts every failure.
                if (purchasingIAP)
                {
                    redeemError = true;
                }
                redeemErrorCount++;

                ActivityView.Hide();
                int code = response.errorcode;
                string title = string.Empty;
                string msgs = string.Empty;
                //createIAPTransaction will return code 0
                if (code == 0)
                {
                    // Code 0 is reported as a connection failure under code 601; other codes get a
                    // client or server error title, and the template is filled with the code and
                    // with whether a recover or a redeem failed.
                    code = 601;
                    title = Locale.Strings.connectionFailed;
                    msgs = Locale.Strings.connectionFailed_msg;
                }
                else
                {
                    title = response.isclienterror ? Locale.Strings.clientError : Locale.Strings.serverError;
                    string process = this.restoringIAP ? Locale.Strings.recover : Locale.Strings.redeem;
                    msgs = Locale.Strings.restoreIAPError_msg;
                    msgs = msgs.Replace("YYYYY", process.ToLower());
                    msgs = msgs.Replace("XXXXX", code.ToString());
                }
                SendAnalytic(shopType, "Redeem_Fail", response.iapid);
                msgs = msgs + "\n" + ClientSettings.SupportMessage;
                // Retry runs the caller's retry action; Cancel clears all busy flags and the
                // pending transaction so the dialog can close or buy again.
                MsgBox.RetryCancel("[" + code + "] " + title, msgs, onRetry, () =>
                {
                    purchasingIAP = false;
                    restoringIAP = false;
                    redeem = null;
                    ActivityView.Hide();
                });
            }
        }
    }
    #endregion

    #region /*------Recover------*/
    public void Restore()
    {
        // Ignored while busy. restoredCount is reset for this run, and restoringIAP stays true
        // until the run ends, fails or is cancelled.
        if (Processing)
        {
            return;
        }

        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);

        restoredCount = 0;
        restoringIAP = true;

        tpshop.Recover(IAPTable.Instance.CreateIdList(), RecoverStarting, RecoverFailed);
    }

    private void RecoverStarting(List<IAPProductRecoverInfo> toRestore)
    {
        // No recoverable transactions ends the restore with a message.
        if (toRestore == null || toRestore.Count == 0)
        {
            MsgBox.OK(Locale.Strings.recover, Locale.Strings.noTransactionToRecover);
            restoringIAP = false;
            ActivityView.Hide();
        }
        else
        {
            Redeem_Restore(toRestore);
        }
    }

    void RecoverFailed(string message)
    {
        // A failed lookup ends the restore and shows the store's message.
        restoringIAP = false;
        ActivityView.Hide();
        MsgBox.OK(Locale.Strings.recover, message);
    }

    void Redeem_Restore(List<IAPProductRecoverInfo> toRestore)
    {
        // Transactions are redeemed one at a time from the head of the list; the list is shortened
        // only after a success, so a retry starts with the same transaction.
        if (toRestore.Count == 0)
        {
            return;
        }

        ActivityView.Hide();

        // Any earlier spinner is replaced; silent runs show it without text.
        if (silentRecover)
        {
            ActivityView.Show(null);
        }
        else
        {
            ActivityView.Show(Locale.Strings.recovering);
        }

        redeem = RedeemService.Purchase(toRestore[0].transactionId, toRestore[0].productId, toRestore[0].receipt, toRestore[0].signature, toRestore[0].originalJson, toRestore[0].developerPayload, true, (r) =>
        {
            // RedeemCallback handles messages, confirmation and errors first; on failure its retry
            // calls Redeem_Restore with the unchanged list.
            RedeemCallback(r, () =>
            {
                Redeem_Restore(toRestore);
            });

            if (r.ok)
            {
                // Transactions reported with notNeedRestore are completed but not counted: of
                // three transactions where only the first needs no restore, restoredCount ends at
                // 2 and the completed message is shown.
                if (!r.notNeedRestore)
                {
                    restoredCount++;
                }

                // The history entry is completed before moving on, so the recover button at the
                // end reflects what remains.
                IAPHistory.Complete(toRestore[0].history);
                toRestore.RemoveAt(0);

                if (toRestore.Count > 0)
                {
                    Redeem_Restore(toRestore);
                }
                else
                {
                    restoringIAP = false;
                    ActivityView.Hide();
                    redeemError = false;

                    // With nothing restored, the message is skipped for silent runs; a non-zero
                    // count always shows the completed message.
                    if (restoredCount == 0)
                    {
                        if (!silentRecover)
                        {
                            MsgBox.OK(Locale.Strings.recover, Locale.Strings.noItemToRecover);
                        }
                    }
                    else
                    {
                        MsgBox.OK(Locale.Strings.recover, Locale.Strings.recoverCompleted);
                    }
                    silentRecover = false;
                    // The button stays visible only while some history remains.
                    recoverButtonRoot.SetActive(IAPHistory.HasHistory);
                }
            }
        });
    }
    #endregion

    /// <summary>
    /// Returns the open dialog, or null once Close has run.
    /// </summary>
    public static ShopDialogNewUI Instance
    {
        get
        {
            return _instance;
        }
    }

    static void _Instantiate(EasyShopType shopType, Conversion[] conversions, Action onClosed, EasyShopSession session, bool popupAnimate)
    {
        // An open dialog is closed first. If it holds the same onClosed callback, as when page
        // arrows or sorting rebuild the shop, the callback is detached so it passes to the new
        // dialog instead of being fired.
        if (_instance != null)
        {
            if (_instance.onClosed == onClosed)
            {
                _instance.onClosed = null;
            }
            _instance.Close();
            _instance = null;
        }

        _instance = GlobalManager.instance.CreateShopNewUI();

        // Without a uGUICamera-tagged object the canvas keeps its prefab settings.
        GameObject[] cameras = GameObject.FindGameObjectsWithTag("uGUICamera");
        if (cameras.Length > 0)
        {
            Camera uiCamera = cameras[0].GetComponent<Camera>();
            _instance.canvas.worldCamera = uiCamera;
            _instance.canvas.sortingLayerName = "UI";
        }

        _instance.onClosed = onClosed;
        _instance.shopType = shopType;
        _instance.conversions = conversions;
        _instance.session = session != null ? session : new EasyShopSession();

        // Without animation the content is shown at full scale and AnimateOpenDone runs at once;
        // with animation it runs when the tween finishes.
        if (popupAnimate)
        {
            _instance.PopupAnimate();
        }
        else
        {
            _instance.root.transform.localScale = new Vector3(1, 1, 1);
            _instance.AnimateOpenDone();
        }
    }

    void Close()
    {
        // Closing is refused while busy, including from the back button and the close animation.
        if (Processing)
        {
            return;
        }

        // onClosed fires once and is cleared, and the item objects are destroyed explicitly before
        // the dialog itself.
        _instance = null;

        if (onClosed != null)
        {
            onClosed();
            onClosed = null;
        }

        // items is null before InitializeShopItems has run or after an earlier Close, which skips
        // the cleanup.
        if (items != null)
        {
            foreach (GameObject itemObject in allitems)
            {
                Destroy(itemObject);
            }
            allitems.Clear();
            items.Clear();
            items = null;
        }

        Destroy(gameObject);
        _instance = null;
    }

    void PopupAnimate()
    {
        tweenScale.enabled = true;
        isAnimiatePopup = true;
    }

    public void AnimateClose()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);

        // Switches the finish handler so the tween ends in Close.
        tweenScale.callWhenFinished = "AnimateCloseDone";

        // If the dialog opened without tweening, the tween's from and to are swapped and played
        // forward, shrinking from the open scale; after a popup open the same tween plays in
        // reverse.
        if (!isAnimiatePopup)
        {
            Vector3 v = tweenScale.from;
            tweenScale.from = tweenScale.to;
            tweenScale.to = v;
            tweenScale.enabled = true;

            tweenScale.Play(true);
        }
        else
        {
            tweenScale.Play(false);
        }
    }

    public void AnimateCloseDone()
    {
        // Disables and hides the tween target before Close.
        tweenScale.enabled = false;
        tweenScale.gameObject.SetActive(false);
        Close();
    }

    public void AnimateOpenDone()
    {
        //Check Freevip active and tutorial frequency done
        var incentActiveState = IncentActivity.Instance.Find<IncentAdsFreeVIP>();
        // The onboarding panel appears only in the VIP shop, and only while the free VIP incentive
        // exists with a non-zero SignalMaximum.
        if(incentActiveState != null && incentActiveState.SignalMaximum != 0)
        {
            if (shopType == EasyShopType.VIP && tutorialPanel != null)
                tutorialPanel.SetActive(true);
        }  
    }

    /////////////////////////////////////////////////////////
    // UTIL FUNC
    public long OrderByNewRelease(DdbItem x)
    {
        // Themes without a release date get Int32.MaxValue ticks, which is far below the ticks of
        // any real date, so in descending order they sort after dated themes.
        return Theme.Get(x.GetHashKey()).ReleaseDateTimeUTC.HasValue ? Theme.Get(x.GetHashKey()).ReleaseDateTimeUTC.Value.Ticks : System.Int32.MaxValue;
    }

    public long OrderByRarity(DdbItem x)
    {
        // Higher rarity values come first under OrderByDescending.
        return Theme.Get(x.GetHashKey()).Rarity;
    }

    public long OrderByFree(DdbItem x)
    {
        // The boolean keys return 1 or 0, so when sorted in descending order the matching skins
        // come first.
        bool a = ProductsTable.Instance.IsFreeSkin(x.GetHashKey());
        return a ? 1 : 0;
    }

    public long OrderByFreeVIP(DdbItem x)
    {
        bool a = ProductsTable.Instance.IsFreeSkinForVIPOnly(x.GetHashKey());
        return a ? 1 : 0;
    }

    public long OrderByOwned(DdbItem x)
    {
        bool a = InventoryTable.Instance.HasProduct(x.GetHashKey());
        return a ? 1 : 0;
    }

    public long OrderByFavourite(DdbItem x)
    {
        // Any stored key beginning with Skin_Fav_ and this skin's hash key counts as a favourite,
        // provided the first match is non-empty.
        string[] keyStrings = PlayerPrefSettings.GetKeysWithPrefix("Skin_Fav_" + x.GetHashKey());
        bool a = keyStrings != null && keyStrings.Length > 0 && !string.IsNullOrEmpty(keyStrings[0]);
        return a ? 1 : 0;
    }

    public void OnScrollBarChanged(float value)
    {
        
    }
}
