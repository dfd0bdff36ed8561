/*
 * Runs a single in-game shop dialog that lists currency conversions, skin products or store in-app
 * purchases, depending on the shop type it is opened with. A static Show call gathers the
 * conversions for that type; _Instantiate then closes any open dialog and hands the new one its
 * type, conversion list, close callback and session. Start runs Init, or Update does once no
 * database transaction is pending; Init builds the header, rows and currency widgets and starts ad
 * caching. Confirming a row leads to a server currency exchange, a product purchase, or a store
 * purchase followed by a server redeem. While any of these is pending, Processing (built from init
 * and the IAP state fields) makes Show, Close, conversions, store purchases and Restore return
 * early.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class EasyShopDialog : MonoBehaviour
{
    #region UI Consts
    /// <summary>
    /// Prefabs and scene references set in the inspector. easyShopItem_prefab must carry an
    /// EasyShopItem component, because every AddItem overload reads it with GetComponent and uses
    /// the result directly.
    /// </summary>
    public GameObject easyShopItem_prefab;
    public EasyShopFreeVIPItem freeVipItem_prefab;
    public EasyShopFreeItem freeItem_prefab;
    public GameObject currencyWidget_prefab;
    public GameObject menuRoot;
    public UITable menuTable;
    public UIGrid itemsGrid;
    public UIGrid currencyGrid;
    public UISprite shopIcon;
    public UILabel nameLabel;
    public UILabel descriptionLabel;
    public GameObject headerOffset;
    public UIDraggableCamera draggableCamera;
    public GameObject recoverButtonRoot;
    /// <summary>
    /// Reward-ad component. Close and row confirmations do nothing while its IsAdShowing is true,
    /// and OnItemsReady starts caching an ad on it.
    /// </summary>
    public IncentAdComponent getRewardButtonRoot;
    public UILabel customMessage;
    public AudioClip sfx_menu;
    public AudioClip sfx_confirm;
    public AudioClip sfx_success;
    #endregion

    /// <summary>
    /// allitems holds every row object placed in itemsGrid, including free and free-VIP rows, and
    /// is what Close destroys. items holds only the EasyShopItem rows, which UpdateUI refreshes and
    /// ValidateItemList shows or hides.
    /// </summary>
    private List<GameObject> allitems;
    private List<EasyShopItem> items;
    /// <summary>
    /// currencyWidgets and addedCurrency grow together in AddCurrency. The first keeps the widget
    /// components so Close can destroy them; the second keeps the keys already shown, so each
    /// currency gets at most one widget and AdjustCurrencyGrid can count them.
    /// </summary>
    private List<CurrencyWidget> currencyWidgets;
    private List<ConversionKey> addedCurrency = new List<ConversionKey>();

    /// <summary>
    /// Tab objects and their splitters. Awake hides the ticket, upgrade, skin, egg, stardust and
    /// guardian pairs; the other pairs keep the active state the prefab gives them.
    /// </summary>
    public GameObject tpTab, tpTabSplitter;
    public GameObject tcTab, tcTabSplitter;
    public GameObject ticketTab, ticketTabSplitter;
    public GameObject itemTab, itemTabSplitter;
    public GameObject upgradeTab, upgradeTabSplitter;
    public GameObject skinTab, skinTabSplitter;
    public GameObject vipTab, vipTabSplitter;
    public GameObject eggTab, eggTabSplitter;
    public GameObject stardustTab, stardustTabSplitter;
    public GameObject guardianTab, guardianTabSplitter;

    /// <summary>
    /// Reports one shop action twice, as an event and as a screen view, both tagged with the shop
    /// type and, when given, the row key.
    /// </summary>
    public void SendAnalytic(EasyShopType shopType, string action, string shopItem = null)
    {
        MeldaniaAnalyticsTagManager.TrackEventEasyShopType(shopType, action, shopItem);
        MeldaniaAnalyticsTagManager.TrackScreenEasyShopType(shopType, shopItem);
    }

    public EasyShopType ShopType
    {
        get
        {
            return shopType;
        }
    }

    /// <summary>
    /// Called and cleared by both CloseCall and Close, so it runs at most once per dialog.
    /// </summary>
    internal Action onClosed; // caller 가 넘는 함수. 샵이 닫힐때 불림

    internal EasyShopType shopType; // 현재 샵의 종류. QtyShopType.None 일 때는 유효하지 않은 샵.
    /// <summary>
    /// Rows for conversion shops, chosen by Show and assigned by _Instantiate. It stays null for
    /// IAP, VIP and Skins, which Init allows to run without it.
    /// </summary>
    private Conversion[] conversions;

    /// <summary>
    /// Purchase counters for this opening. _Instantiate creates a new one when the caller passes
    /// none, so ExecuteConversion and CloseCall can use it directly.
    /// </summary>
    internal EasyShopSession session;

    /// <summary>
    /// ConversionKey와 EasyShopDialog의 EasyShopType을일치시키면 EasyShopDialog으로 간편 호출
    /// </summary>
    /// <param name="conversionKey"></param>
    public static void Show(ConversionKey conversionKey, Action onClose = null)
    {
        // Maps a currency key to the shop that sells it; a key that matches no branch opens
        // nothing. ThapPoint is tested in its own if, so the else-if chain below is still
        // evaluated for it.
        if (conversionKey == ConversionKey.ThapPoint)
            EasyShopDialog.Show(EasyShopType.IAP, onClose);
        if (conversionKey == ConversionKey.VIP)
            EasyShopDialog.Show(EasyShopType.VIP, onClose);
        else if (conversionKey == ConversionKey.ThapCoin)
            EasyShopDialog.Show(EasyShopType.ThapPoint_ThapCoin, onClose);
        else if (conversionKey == ConversionKey.TmTicket)
            EasyShopDialog.Show(EasyShopType.ThapPoint_TmTicket, onClose);
        else if (conversionKey.IsEffector())
            EasyShopDialog.Show(EasyShopType.Upgrades, onClose);
        else if (conversionKey == ConversionKey.Egg)
            EasyShopDialog.Show(EasyShopType.Egg, onClose);
        else if (conversionKey == ConversionKey.Stardust)
            EasyShopDialog.Show(EasyShopType.Stardust, onClose);
        else if (conversionKey == ConversionKey.Gacha)
            EasyShopDialog.Show(EasyShopType.GuardianGacha, onClose);
    }

    /// <summary>
    /// 샵을 연다
    /// </summary>
    /// <param name="shopType">보여줄 샵의 타입</param>
    /// <param name="onClose">상점이 닫힌 후 불릴 콜백</param>
    /// <param name="session">콜백이 넘겨줄 세션 정보</param>
    public static void Show(
        EasyShopType shopType,
        Action onClose = null,
        EasyShopSession session = null, 
        bool _showFreeVIPArrow = false )
    {
        // The arrow flag is static and is stored before any early return, so every call overwrites
        // the value the next free VIP row reads in AddFreeVIPItem.
        showFreeVIPArrow = _showFreeVIPArrow;

        // 유효하지 않은 샵
        if (shopType == EasyShopType.None)
        {
            return;
        }

        // 이미 처리중
        if (_instance != null && _instance.Processing)
        {
            // A busy open dialog is left alone and the request is dropped; otherwise _Instantiate
            // would call Close on it, and Close refuses while busy.
            return;
        }

        // IAP, VIP 타입은 이렇게 처리해주어야 아이템 타입과 동일하게 처리할 수 있음
        if (shopType == EasyShopType.ThapPoint_VIP) shopType = EasyShopType.VIP;

        // 모드별 처리
        Conversion[] conversions = null;
        // Each branch fills conversions for its shop. IAP, VIP and Skins leave it null because
        // their rows come from the store or the products table in InitializeShopItems. Every
        // conversion branch returns without opening a dialog when the lookup finds nothing.
        if (shopType == EasyShopType.IAP)
        {
            // no processing anyway...
        }
        else if (shopType == EasyShopType.VIP)
        {
            // no processing anyway...
        }
        else if (shopType == EasyShopType.Upgrades)
        {
            conversions = ConversionsTable.Instance.GetConversionsWithActiveAttribute("IsInGameItem", "IsPermanent", "ShowInUpgradeShop");
            if (conversions.Length == 0)
                return;
        }
        else if (shopType == EasyShopType.Items)
        {
            // Items takes the conversions returned for IsInGameItem and keeps only those whose
            // IsPermanent is false, so permanent ones are left out of this list.
            Conversion[] items = ConversionsTable.Instance.GetConversionsWithActiveAttribute("IsInGameItem");
            List<Conversion> temp = new List<Conversion>();
            foreach (Conversion item in items)
                if (!item.IsPermanent)
                    temp.Add(item);
            conversions = temp.ToArray();
            if (conversions.Length == 0)
                return;
        }
        else if (shopType == EasyShopType.Skins)
        {
            // no processing anyway...
        }
        else if (shopType == EasyShopType.Egg)
        {
            // Egg, GuardianGacha and Stardust each list the conversions whose output is the
            // matching key.
            conversions = ConversionsTable.Instance.GetConversionsOfOutput(ConversionKey.Egg);
            if (conversions.Length == 0)
                return;
        }
        else if (shopType == EasyShopType.GuardianGacha)
        {
            conversions = ConversionsTable.Instance.GetConversionsOfOutput(ConversionKey.Gacha);
            if (conversions.Length == 0)
                return;
        }
        else if (shopType == EasyShopType.Stardust)
        {
            conversions = ConversionsTable.Instance.GetConversionsOfOutput(ConversionKey.Stardust);
            if (conversions.Length == 0)
                return;
        }
        else
        {
            // Any other type name is split at underscores. For example, ThapPoint_ThapCoin gives
            // ThapPoint and ThapCoin, which are passed as the two lookup arguments. A name with no
            // underscore, or with more than one, gives a length other than 2 and opens nothing.
            string[] splited = shopType.ToString().Split('_');
            if (splited.Length != 2)
                return; // 이잡스여행용 임시대응

            // 보여줄 컨버전 수집
            conversions = ConversionsTable.Instance.GetConversions(
                splited[0],
                splited[1]);

            if (conversions.Length == 0)
                return;
        }

        // Reached only for a valid shop type and, for conversion shops, only when at least one
        // conversion was found.
        _Instantiate(shopType, conversions, onClose, session);
    }
    #region MonoBase
    /// <summary>
    /// Registers Close for the hardware back key as soon as the object exists; OnDestroy removes
    /// it. The recover button also starts hidden, and only Init, ShowIncompletedRedeemWarning and
    /// the end of a restore turn it on.
    /// </summary>
    void Awake()
    {
        HardwareBack.Register(Close, -2);

        recoverButtonRoot.SetActive(false);
        ticketTab.SetActive(false);
        ticketTabSplitter.SetActive(false);
        upgradeTab.SetActive(false);
        upgradeTabSplitter.SetActive(false);
        skinTab.SetActive(false);
        skinTabSplitter.SetActive(false);

        eggTab.SetActive(false);
        eggTabSplitter.SetActive(false);

        stardustTab.SetActive(false);
        stardustTabSplitter.SetActive(false);

        guardianTab.SetActive(false);
        guardianTabSplitter.SetActive(false);
    }

    /// <summary>
    /// Init must wait until no database transaction is pending. If one is pending, a loading view
    /// is shown and Update keeps polling; otherwise Init runs at once. The button labels are set
    /// first in either case.
    /// </summary>
    void Start()
    {
        SetLocaleText();

        if (DatabaseHubWorker.HasTransaction)
        {
            ActivityView.Show(Locale.Strings.loading);
        }
        else
        {
            Init();
        }
    }

    private void SetLocaleText()
    {
        recoverButton.text = Locale.Strings.recover;
        incentAdButton.text = Locale.Strings.IncentAdButton;
    }

    /// <summary>
    /// Polls each frame until Init has run. Once init is true, this method does no further work.
    /// </summary>
    void Update()
    {
        if (!init)
        {
            if (!DatabaseHubWorker.HasTransaction)
            {
                ActivityView.Hide();
                Init();
            }
        }
    }
    #endregion

    #region Member
    /// <summary>
    /// Set at the top of Init. While it is false, Processing reports true, so Close and every
    /// guarded action refuse until Init has started.
    /// </summary>
    bool init;            // 초기화
    public UILabel recoverButton;               // VIP, 복원 버튼, 프로세싱 중에는 상호작용이 멈춤
    public UILabel incentAdButton;
    public UILabel tcText,tpText,ticketText,itemText,upgradeText;
    public UILabel incentiveAdText;
    #endregion

    #region Inits
    /// <summary>
    /// 초기화 함수
    /// </summary>
    void Init()
    {
        // The flag makes Init run once, even though both Start and Update can call it. It is set
        // before the checks below, because Close refuses while Processing is true, and Processing
        // is true whenever init is false.
        if (init)
            return;
        init = true;

        // 모드 체크
        if (shopType == EasyShopType.None)
        {
            Close();
            return;
        }
        // Conversion shops need at least one row. IAP, VIP and Skins get their rows later or from
        // other tables, so a null list is allowed for them.
        if (shopType != EasyShopType.IAP
            && shopType != EasyShopType.VIP
            && shopType != EasyShopType.Skins)
        {
            if (conversions == null || conversions.Length == 0)
            {
                Close();
                return;
            }
        }
        // The TmTicket conversion shop is closed at once, even though Show gathered conversions
        // for it.
        if (shopType == EasyShopType.ThapPoint_TmTicket)
        {
            Close();
            return;
        }


        // 복원버튼, VIP 버튼 조건 체크
        if ((shopType == EasyShopType.VIP || shopType == EasyShopType.IAP) &&
            (Application.platform == RuntimePlatform.IPhonePlayer && IAPHistory.HasHistory))
        {
            // Restore is offered only in the IAP and VIP shops, only on iPhone, and only when
            // IAPHistory records an unfinished purchase. Otherwise the button stays hidden.
            recoverButtonRoot.SetActive(true);
        }
        else
        {
            recoverButtonRoot.SetActive(false);
        }


        // 메뉴 아이콘 초기화
        EasyShopMenuItem[] items = menuRoot.GetComponentsInChildren<EasyShopMenuItem>();
        // Every EasyShopMenuItem under menuRoot receives this dialog and the current type.
        foreach (EasyShopMenuItem item in items)
            item.Setup(this, shopType);


        // 이름, 설명 초기화
        nameLabel.text = EasyShopHelper.GetShopDisplayName(shopType);
        descriptionLabel.text = EasyShopHelper.GetShopDisplayDescription(shopType);
        // An empty description moves the header to its local origin; a non-empty one keeps the
        // position from the prefab.
        if (string.IsNullOrEmpty(descriptionLabel.text))
            headerOffset.transform.localPosition = Vector3.zero; // position for no description
        shopIcon.ThapsterAtlasId = EasyShopHelper.GetShopIconAtlasId(shopType);
        shopIcon.spriteName = EasyShopHelper.GetShopIconSpriteName(shopType);
        // MakePixelPerfect sizes the sprite from the sprite just chosen, so it has to follow the
        // atlas and sprite name assignments.
        shopIcon.MakePixelPerfect();

        // The custom message is read from the game variables table only for IAP and VIP shops; a
        // missing value becomes an empty string.
        customMessage.text = (shopType == EasyShopType.IAP || shopType == EasyShopType.VIP ? GameVarsTable.Instance.GetLocalizedValue("EasyShopCustomMessage") ?? string.Empty : string.Empty);

        // 아이템, 판매 리스트 초기화
        InitializeShopItems();


        // sfx
        PlayMenuSFX();

        // analytic
        this.SendAnalytic(shopType, "ShowDialog");
    }

    /// <summary>
    /// Undoes the back-key registration from Awake and hides any activity view this dialog may have
    /// left showing.
    /// </summary>
    void OnDestroy()
    {
        HardwareBack.Unregister(Close);
        ActivityView.Hide();
    }

    /// <summary>
    /// Creates the row lists anew, then fills itemsGrid according to the shop type. IAP and VIP add
    /// a TPShop_Unity component and start the store setup; their rows arrive later, in
    /// ProductQueried. Skins and conversion shops build their rows right here.
    /// </summary>
    void InitializeShopItems()
    {
        allitems = new List<GameObject>();
        items = new List<EasyShopItem>();
        currencyWidgets = new List<CurrencyWidget>();

        if (shopType == EasyShopType.IAP)
        {
            // a slot for IAP
            tpshop = gameObject.AddComponent<TPShop_Unity>();

            // IAP init
            InitializeIAP();
        }
        else if (shopType == EasyShopType.VIP)
        {
            tpshop = gameObject.AddComponent<TPShop_Unity>();

            // IAP init
            InitializeIAP();
        }
        else if (shopType == EasyShopType.Skins)
        {
            // Only purchasable skin products become rows. Each skin row also requests the
            // ThapPoint and ThapCoin widgets.
            List<DdbItem> skins = ProductsTable.Instance.GetSkinProducts(purchasableOnly: true);
            foreach (DdbItem skin in skins)
                AddItem(skin);
            // adjust currency grid
            currencyGrid.Reposition();

            OnItemsReady();
        }
        else
        {
            // if egg or gacha, get only free item and paid item
            if(shopType == EasyShopType.Egg)
            {
                // Free rows come from incentive activities whose enum names start with FreeEgg or
                // FreeGacha. An activity is shown only when Find returns it and it is active.
                // These rows are created before the paid rows and are kept only in allitems.
                IncentActivityId[] list = (IncentActivityId[])System.Enum.GetValues(typeof(IncentActivityId));

                foreach (IncentActivityId id in list)
                {
                    if (id.ToString().StartsWith("FreeEgg"))
                    {
                        var item = IncentActivity.Instance.Find<IncentActivity_FreeEggBase>(id);

                        if (item != null && item.IsActive)
                            AddFreeItem(item);
                    }
                }
            }
            if (shopType == EasyShopType.GuardianGacha)
            {
                IncentActivityId[] list = (IncentActivityId[])System.Enum.GetValues(typeof(IncentActivityId));

                foreach (IncentActivityId id in list)
                {
                    if (id.ToString().StartsWith("FreeGacha"))
                    {
                        var item = IncentActivity.Instance.Find<IncentActivity_FreeGachaBase>(id);

                        if (item != null && item.IsActive)
                            AddFreeItem(item);
                    }
                }
            }
            if (shopType == EasyShopType.Stardust)
            {
                // Stardust gets its widget up front, even if no conversion uses it.
                AddCurrency(ConversionKey.Stardust);
            }
            // Each conversion becomes a row, except those AddItem skips. ValidateItemList then
            // sets which upgraded rows are visible. OnItemsReady runs here only when a list
            // exists.
            if(conversions != null)
            {
                // Conversion Shop Init. iterate conversion list
                for (int i = 0; i < conversions.Length; i++)
                {
                    AddItem(ref conversions[i]);
                }
                ValidateItemList();

                // adjust currency grid
                currencyGrid.Reposition();

                OnItemsReady();
            }
        }

        // adjust currency grid
        AdjustCurrencyGrid();
        // The currency grid offset is recomputed for every type. For IAP and VIP no widget exists
        // yet, so ProductQueried computes it again when the store answers.
        menuTable.Reposition();
    }

    /// <summary>
    /// For each upgraded row, hides every other upgraded row with the same Output and then shows
    /// itself. Rows are visited in list order, so the last upgraded row for an Output stays
    /// visible: with upgraded rows A then B sharing an Output, A hides B, then B hides A and shows
    /// itself. Rows that are not upgraded are left unchanged.
    /// </summary>
    void ValidateItemList()
    {
        foreach (EasyShopItem easyShopItem in items)
        {
            // 업그레이드
            if (easyShopItem.IsUpgraded)
            {
                easyShopItem.UpdateUI();

                foreach (EasyShopItem easyShopItem2 in items)
                {
                    if (easyShopItem == easyShopItem2)
                        continue;

                    if (easyShopItem2.IsUpgraded == false)
                        continue;

                    if (easyShopItem.conversion.Output == easyShopItem2.conversion.Output)
                    {
                        // 두 아이템 중 하나가 업그레이드 됬지만 Output이 같기 때문에 업그레이드 되지 않은 아이템을 숨긴다
                        easyShopItem2.gameObject.SetActive(false);
                    }
                }

                // 활성화해 준다
                easyShopItem.gameObject.SetActive(true);
            }
        }

        // The grid is laid out again after the active flags change.
        itemsGrid.Reposition();
    }

    /// <summary>
    /// Starts caching a reward ad for the EasyShop location once rows exist; GetReward later plays
    /// it.
    /// </summary>
    void OnItemsReady()
    {
        getRewardButtonRoot.StartCaching(AdLocation.EasyShop, null);
    }

    /// <summary>
    /// Slides the currency grid left by one cell for each widget beyond the first, keeping y and z.
    /// For example, with cellWidth 120: 3 widgets give x = -240, 1 widget gives 0, and no widgets
    /// give +120. The result depends only on the count, so calling it again gives the same
    /// position.
    /// </summary>
    void AdjustCurrencyGrid()
    {
        Vector3 originPosition = currencyGrid.transform.localPosition;
        float newX = -currencyGrid.cellWidth * (addedCurrency.Count - 1);
        currencyGrid.transform.localPosition = new Vector3(newX, originPosition.y, originPosition.z);
    }

    /// <summary>
    /// Conversions whose input or output key IsThapsterModeOnly reports are skipped before anything
    /// is created.
    /// </summary>
    void AddItem(ref Conversion conversion)
    {
		if (CurrencyHelper.IsThapsterModeOnly(conversion.Input.conversionKey) || CurrencyHelper.IsThapsterModeOnly(conversion.Output.conversionKey))
			return;
		
		GameObject easyShopItemPrefab = Instantiate<GameObject>(easyShopItem_prefab);
        // The row name encodes the conversion. Upgrades uses the output key as two digits (key 7
        // gives "07"). Items adds the input key and the output triggers, with a null triggers
        // value as 0 (for example "07 03 00"). Other shops use the table hash key.
        if (shopType == EasyShopType.Upgrades)
            easyShopItemPrefab.name = ((int)conversion.Output.conversionKey).ToString("00");
        else if (shopType == EasyShopType.Items)
            easyShopItemPrefab.name = ((int)conversion.Output.conversionKey).ToString("00") + " " + ((int)conversion.Input.conversionKey).ToString("00") + " " + conversion.Output.triggers.GetValueOrDefault().ToString("00");
        else
            easyShopItemPrefab.name = conversion.TableHashKey;
        // Assigning transform.parent keeps world values, so local position and scale are reset
        // afterwards. The row starts at the grid origin at unit scale until the grid lays it out.
        easyShopItemPrefab.transform.parent = itemsGrid.transform;
        easyShopItemPrefab.transform.localPosition = Vector3.zero;
        easyShopItemPrefab.transform.localScale = Vector3.one;

        // The row keeps a reference back to this dialog and calls EasyShopItemConfirmCallback with
        // a repeat count when it is confirmed.
        EasyShopItem item = easyShopItemPrefab.GetComponent<EasyShopItem>();
        item.dialog = this;
        item.shopType = shopType;
        item.conversion = conversion;
        item.confirmCallback = EasyShopItemConfirmCallback;

        // set drag camera
        UIDragCamera[] allcams = item.GetComponentsInChildren<UIDragCamera>();
        // Every UIDragCamera in the row is pointed at this dialog's draggable camera, so dragging
        // on a row moves the list.
        foreach (UIDragCamera cam in allcams)
        {
            cam.draggableCamera = draggableCamera;
        }

        // The row is recorded in both lists. Then both its keys request a widget; AddCurrency
        // ignores keys outside its five currencies and keys already shown.
        items.Add(item);
        allitems.Add(item.gameObject);

        // currencyWidgets
        AddCurrency(conversion.Input.conversionKey);
        AddCurrency(conversion.Output.conversionKey);
    }

    /// <summary>
    /// Builds a store row named after the product id. index is the row's position among the
    /// products shown, counted in ProductQueried, not its position in the store's list.
    /// </summary>
    void AddItem(int index, ref IAPProductInfo iap)
    {
        // create UI GameObject 
        GameObject easyShopItemPrefab = Instantiate<GameObject>(easyShopItem_prefab);
        easyShopItemPrefab.name = iap.productId;
        easyShopItemPrefab.transform.parent = itemsGrid.transform;
        easyShopItemPrefab.transform.localPosition = Vector3.zero;
        easyShopItemPrefab.transform.localScale = Vector3.one;

        // get script and set delegater
        EasyShopItem item = easyShopItemPrefab.GetComponent<EasyShopItem>();
        item.dialog = this;
        item.shopType = shopType;
        item.useiap = true;
        item.iapIndex = index;
        item.iap = iap;
        item.confirmCallback = EasyShopItemConfirmCallback;

        // set drag camera
        UIDragCamera[] allcams = item.GetComponentsInChildren<UIDragCamera>();
        foreach (UIDragCamera cam in allcams)
        {
            cam.draggableCamera = draggableCamera;
        }

        // add to list
        items.Add(item);
        allitems.Add(item.gameObject);

        // currencyWidgets
        if (iap.isThapPoint)
            AddCurrency(ConversionKey.ThapPoint);
        if (iap.isVIP)
            AddCurrency(ConversionKey.VIP);
    }

    /// <summary>
    /// Static, so it is shared by every dialog. It is written on every Show call and read when a
    /// free VIP row is built.
    /// </summary>
    private static bool showFreeVIPArrow = false;

    /// <summary>
    /// Builds the free VIP row, which VIP shops create before their store products. It has no
    /// EasyShopItem, so it lives only in allitems and never reaches EasyShopItemConfirmCallback.
    /// </summary>
    void AddFreeVIPItem()
    {
        EasyShopFreeVIPItem item = Instantiate<EasyShopFreeVIPItem>(freeVipItem_prefab);
        item.name = "0_" + "freevip";
        item.transform.parent = itemsGrid.transform;
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;

        // The arrow on this row follows the flag from the most recent Show call.
        item.arrowRoot.SetActive(showFreeVIPArrow);

        // set drag camera
        UIDragCamera[] allcams = item.GetComponentsInChildren<UIDragCamera>();
        foreach (UIDragCamera cam in allcams)
        {
            cam.draggableCamera = draggableCamera;
        }

        allitems.Add(item.gameObject);
    }

    /// <summary>
    /// Builds a free row for an incentive activity and lets EasyShopFreeItem.Set fill it. Its name
    /// is "0_" followed by the activity id.
    /// </summary>
    void AddFreeItem(IncentActivityBase activity)
    {
        EasyShopFreeItem availableItem = Instantiate<EasyShopFreeItem>(freeItem_prefab);
        availableItem.name = "0_" + activity.IncentActivityId.ToString();
        availableItem.transform.parent = itemsGrid.transform;
        availableItem.transform.localPosition = Vector3.zero;
        availableItem.transform.localScale = Vector3.one;

        availableItem.Set(activity);

        // set drag camera
        UIDragCamera[] allcams = availableItem.GetComponentsInChildren<UIDragCamera>();
        foreach (UIDragCamera cam in allcams)
        {
            cam.draggableCamera = draggableCamera;
        }

        allitems.Add(availableItem.gameObject);
    }

    /// <summary>
    /// Builds a skin row. Its non-empty skinProductId is what later sends its confirmation to
    /// ExecuteProductPurchase.
    /// </summary>
    void AddItem(DdbItem skin)
    {
        GameObject easyShopItemPrefab = Instantiate<GameObject>(easyShopItem_prefab);
        easyShopItemPrefab.name = skin.GetHashKey();
        easyShopItemPrefab.transform.parent = itemsGrid.transform;
        easyShopItemPrefab.transform.localPosition = Vector3.zero;
        easyShopItemPrefab.transform.localScale = Vector3.one;

        EasyShopItem item = easyShopItemPrefab.GetComponent<EasyShopItem>();
        item.dialog = this;
        item.shopType = shopType;
        item.skinProductId = skin.GetHashKey();
        item.confirmCallback = EasyShopItemConfirmCallback;

        // set drag camera
        UIDragCamera[] allcams = item.GetComponentsInChildren<UIDragCamera>();
        foreach (UIDragCamera cam in allcams)
        {
            cam.draggableCamera = draggableCamera;
        }

        items.Add(item);
        allitems.Add(item.gameObject);

        // currencyWidgets
        AddCurrency(ConversionKey.ThapPoint);
        AddCurrency(ConversionKey.ThapCoin);
    }

    /// <summary>
    /// Adds at most one widget per currency, and only for ThapPoint, ThapCoin, TmTicket, VIP and
    /// Stardust; other keys and repeats return with no change.
    /// </summary>
    void AddCurrency(ConversionKey currency)
    {
        if (currency == ConversionKey.ThapPoint ||
            currency == ConversionKey.ThapCoin ||
            currency == ConversionKey.TmTicket ||
            currency == ConversionKey.VIP ||
            currency == ConversionKey.Stardust)
        {
            // if already have
            if (addedCurrency.Contains(currency))
                return;

            GameObject currencyWidget = Instantiate<GameObject>(currencyWidget_prefab);
            currencyWidget.layer = gameObject.layer; // Need to specify layer change because of the UICamera renders this instance.

            // Also need to ensure it's scale did not change...
            Vector3 originalScale = currencyWidget.transform.localScale;

            // reflect layers to all child objects
            Transform[] all_includeInactive = currencyWidget.GetComponentsInChildren<Transform>(true);
            // The layer is copied to every child, inactive ones included, so the whole widget
            // matches this dialog's layer.
            foreach (Transform t in all_includeInactive)
            {
                t.gameObject.layer = gameObject.layer;
            }
            
            // The prefab's own local scale is applied again after parenting, because assigning
            // transform.parent keeps world scale and would otherwise change it.
            currencyWidget.transform.parent = currencyGrid.transform;
            currencyWidget.transform.localPosition = Vector3.zero;
            currencyWidget.transform.localScale = originalScale;
            CurrencyWidget widget = currencyWidget.GetComponent<CurrencyWidget>();
            widget.ignoreTempAddedValueReflection = true; // We don't need + val changes when added.
            // The widget is bound to its currency and recorded, so Close can destroy it and later
            // calls skip this currency.
            widget.Set(currency, null);
            currencyWidgets.Add(widget);
            addedCurrency.Add(currency);
        }
    }

    #endregion

    #region Close
    /// <summary>
    /// Runs the caller's callback first, reports the close click, closes, and then asks
    /// PreGameDialog to restart if this session bought any upgrades or in-game items.
    /// </summary>
    void CloseCall()
    {
        if (onClosed != null)
        {
            onClosed();
            onClosed = null;
        }

        bool isInGamePurchase = session.successUpgradePurchaseCount > 0 ||
            session.successItemPurchaseCount > 0;

        this.SendAnalytic(shopType, "CloseClick");
        Close();

        if (isInGamePurchase)
        {
            PreGameDialog.TryRestart();
        }
    }

    #endregion

    #region Control
    /// <summary>
    /// Plays the ad that OnItemsReady started caching.
    /// </summary>
    void GetReward()
    {
        getRewardButtonRoot.TryShowCachedVideo();
    }
    #endregion

    #region EasyShopItem Callbacks
    /// <summary>
    /// 실제  Conversion 실행
    /// </summary>
    /// <param name="item">실행 할 item</param>
    /// <param name="repeat">반복 수</param>
    void EasyShopItemConfirmCallback(EasyShopItem item, int repeat)
    {
        // Confirmations are ignored while a reward ad is on screen. Otherwise the row kind picks
        // the path: store rows go to ExecuteIAP, rows with a skin id go to ExecuteProductPurchase,
        // and all others run a conversion repeat times.
        if (getRewardButtonRoot.IsAdShowing)
            return;

        // 해당 아이템이 IAP 아이템이면
        if ( item.useiap )
        {
            // IAP 실행
            ExecuteIAP(item.iap.productId);
        }
        // Skin Item
        else if (string.IsNullOrEmpty(item.skinProductId) == false)
        {
            // Skin 실행
            ExecuteProductPurchase(item);
        }
        else
        {
            // 아이템 실행
            ExecuteConversion(item, repeat);
        }
    }

    /// <summary>
    /// 서버에 재화 교환 요청
    /// </summary>
    /// <param name="item"></param>
    /// <param name="repeat"></param>
    void ExecuteConversion(EasyShopItem item, int repeat)
    {
        // One request at a time: Processing includes a pending exchange, so a second confirmation
        // during an exchange is dropped.
        if (Processing)
            return;

        // The activity view stays up until the exchange callback hides it.
        ActivityView.Show("Purchasing...");

        // exchange currency
        CurrencyExchange.Exchange(item.conversion, repeat,
        delegate(CurrencyExchangeResponse r)
        {
            ActivityView.Hide();

            // On failure, the server message is appended when present, and dismissing the message
            // box closes the dialog.
            if (r.error)
            {
                this.SendAnalytic(shopType, "ItemPurchaseFail", item.conversion.TableHashKey);
                string buyerror_message = Locale.Strings.EasyShopDialog_Error;
                if (!string.IsNullOrEmpty(r.errorMessage))
                    buyerror_message += "\n" + r.errorMessage;
                MsgBox.OK(Locale.Strings.error, buyerror_message, Close);
            }
            else
            {
                // On success, every row refreshes, all currency widgets sync and the success sound
                // plays before the message is built.
                this.SendAnalytic(shopType, "ItemPurchaseSuccess", item.conversion.TableHashKey);

                foreach (EasyShopItem _item in items)
                {
                    _item.UpdateUI();
                }

                CurrencyWidget.SyncAllWidgets();
                CurrencyAmount.SyncAllWidgets();
                PlaySuccessSFX();

                // success message
                string message = Locale.Strings.EasyShopDialog_BuySuccessMessage;

                // resource name
                int multiplied = item.conversion.OutputValue * repeat;
                // multiplied is the total output, OutputValue times repeat; a total above 1
                // selects the plural name. For example, OutputValue 500 with repeat 3 gives 1500
                // and a plural name.
                string displayName = CurrencyHelper.GetDisplayName(item.conversion.Output, false, multiplied > 1);

                // input and output are the amounts for one conversion, not multiplied by repeat,
                // and are sent only to analytics. Values of zero or below are sent as 0.
                long input = 0;
                long output = 0;

                if (item.conversion.InputValue > 0)
                {
                    input = item.conversion.InputValue;
                }

                if (item.conversion.OutputValue > 0)
                {
                    output = item.conversion.OutputValue;
                }

                // A VIP output is shown as a time string followed by VIP. Analytics receives
                // multiplied / 24 with integer division: 72 gives 3 and 30 gives 1.
                if (item.conversion.Output.conversionKey == ConversionKey.VIP)
                {
                    displayName = VIPHelper.ToVIPTimeString(multiplied) + " VIP";

                    MeldaniaAnalyticsTagManager.TrackEventGemSpentVIP(input);
                    MeldaniaAnalyticsTagManager.TrackEventVIPPurchaseDays(multiplied / 24);
                }
                else
                {
                    // Non-effector outputs get the total in front, with group separators ("n0"
                    // makes 1500 into "1,500" in an English culture); effector names appear alone.
                    if (item.conversion.Output.IsEffector == false)
                        displayName = multiplied.ToString("n0") + " " + displayName;

                    // The remaining branches only choose analytics calls: first coin outputs, then
                    // by shop type. Upgrades sends nothing extra.
                    if (item.conversion.Output.conversionKey == ConversionKey.ThapCoin)
                    {
                        MeldaniaAnalyticsTagManager.TrackEventGemToCoin(input);
                        MeldaniaAnalyticsTagManager.TrackEventCoinEarnedAmout(output);
                    }
                    else if (shopType == EasyShopType.Items)
                    {
                        MeldaniaAnalyticsTagManager.TrackEventGemCoinSpent(item, input);
                        MeldaniaAnalyticsTagManager.TrackEventItemPurchase(item, output, "EasyShop_Item");
                    }
                    else if (shopType == EasyShopType.Upgrades)
                    {
                        // Nothing
                    }
                    else if (shopType == EasyShopType.Stardust)
                    {
                        // The input currency label is Coin for ThapCoin, Gem for ThapPoint, and a
                        // fallback label for anything else.
                        string inputCurrency = string.Empty;
                        if (item.conversion.Input.conversionKey == ConversionKey.ThapCoin)
                        {
                            inputCurrency = "Coin";
                        }
                        else if (item.conversion.Input.conversionKey == ConversionKey.ThapPoint)
                        {
                            inputCurrency = "Gem";
                        }
                        else
                        {
                            inputCurrency = "none currency";
                        }
                        MeldaniaAnalyticsTagManager.TrackEventCurrencyExchange(inputCurrency, "Spent", EasyShopType.Stardust.ToString().ToLower(), input);
                        MeldaniaAnalyticsTagManager.TrackEventStardust("purchased", "shop", output, inputCurrency);
                    }
                    else if (shopType == EasyShopType.Egg)
                    {
                        string inputCurrency = string.Empty;
                        if (item.conversion.Input.conversionKey == ConversionKey.ThapCoin)
                        {
                            inputCurrency = "Coin";
                        }
                        else if (item.conversion.Input.conversionKey == ConversionKey.ThapPoint)
                        {
                            inputCurrency = "Gem";
                        }
                        else
                        {
                            inputCurrency = "none currency";
                        }
                        // The egg grade is looked up from the output triggers; the cast to int
                        // requires triggers to hold a value.
                        GuardianEgg egg = GuardianEgg.Get((int)item.conversion.Output.triggers);
                        string eggGrade = egg.Name;
                        
                        MeldaniaAnalyticsTagManager.TrackEventCurrencyExchange(inputCurrency, "Spent", eggGrade, input);
                        MeldaniaAnalyticsTagManager.TrackEventEgg("purchased", eggGrade, output, inputCurrency);
                    }
                    else if (shopType == EasyShopType.GuardianGacha)
                    {
                        // Gacha uses "free" as its fallback label, instead of the label used by
                        // the Stardust and Egg branches.
                        string inputCurrency = string.Empty;
                        if (item.conversion.Input.conversionKey == ConversionKey.ThapCoin)
                        {
                            inputCurrency = "Coin";
                        }
                        else if (item.conversion.Input.conversionKey == ConversionKey.ThapPoint)
                        {
                            inputCurrency = "Gem";
                        }
                        else
                        {
                            inputCurrency = "free";
                        }
                        
                        MeldaniaAnalyticsTagManager.TrackEventCurrencyExchange(inputCurrency, "Spent", EasyShopType.GuardianGacha.ToString(), input);
                    }
                }

                // The localized success text contains an XXXXX placeholder, which is replaced with
                // the display name.
                message = message.Replace("XXXXX", displayName);

                MsgBox.OK(
                    Locale.Strings.success,
                    message,
                    null,
                    true);

                // Rows are checked again after the purchase, because an upgrade can change which
                // rows are shown.
                ValidateItemList();

                // 화면에 다시 그려준다
                session.successfulPurchaseCount++;

                // Upgrades and Items purchases are also counted separately; CloseCall reads those
                // two counts to decide whether to restart.
                if (shopType == EasyShopType.Upgrades)
                    session.successUpgradePurchaseCount++;
                else if (shopType == EasyShopType.Items)
                    session.successItemPurchaseCount++;
            }
        }, CurrencyExchange.GenerateTags(CurrencyExchange.ExchangeLocation.Shop));
    }

    /// <summary>
    /// A skin purchase is skipped for an empty id or for a skin already in the inventory. The
    /// response callback is empty, so this dialog does nothing with the result.
    /// </summary>
    void ExecuteProductPurchase(EasyShopItem item)
    {
        string productId = item.skinProductId;
        if (string.IsNullOrEmpty(productId))
            return;

        bool hasSkin = InventoryTable.Instance.HasProduct(productId);

        if (hasSkin)
            return;

        // Purchasing...
        ProductPurchase.Purchase(
            productId, 
            delegate(ProductPurchaseResponse r)
            {
            });
    }

    /// <summary>
    /// Sound helpers for the dialog's clips. PlayMenuSFX runs at the end of Init; PlaySuccessSFX
    /// runs after a successful exchange or redeem.
    /// </summary>
    public void PlaySuccessSFX()
    {
        GlobalManager.PlaySFX(sfx_success);
    }

    public void PlayConfirmSFX()
    {
        GlobalManager.PlaySFX(sfx_confirm);
    }

    public void PlayMenuSFX()
    {
        GlobalManager.PlaySFX(sfx_menu);
    }
    #endregion

    #region Processing
    /// <summary>
    /// Processing 체크
    /// </summary>
    public bool Processing
    {
        get
        {
            // True until Init has started, and while a currency exchange, store query, store
            // purchase, restore or server redeem is pending. Show, Close, ExecuteConversion,
            // ExecuteIAP and Restore all return early while it is true.
            return (init == false || CurrencyExchange.IsTransactioning || queryingIAP || purchasingIAP || restoringIAP || redeem != null);
        }
    }

    /// <summary>
    /// Builds a multi-line text listing each term of Processing in the same order, for seeing which
    /// one keeps the dialog busy.
    /// </summary>
    string processinglog()
    {
        string a = "processinglog";
        a += "\n!init = " + !init;
        a += "\nCurrencyExchange.IsTransactioning = " + CurrencyExchange.IsTransactioning;
        a += "\nqueryingIAP = " + queryingIAP;
        a += "\npurchasingIAP = " + purchasingIAP;
        a += "\nrestoringIAP = " + restoringIAP;
        a += "\nredeem != null = " + (redeem != null);
        return a;
    }
    #endregion

    #region IAP / TPShop
    /// <summary>
    /// TPShop interface 클래스
    /// 
    /// Unity API 의 경우 TPShop_Unity
    /// </summary>
    TPShopBase tpshop;              // TPShop interface;

    /// <summary>
    /// Store flags that feed Processing. queryingIAP covers the product query until ProductQueried.
    /// purchasingIAP covers a purchase until it is cancelled, fails, redeems successfully or its
    /// redeem error is cancelled. restoringIAP covers a Restore until its list ends, fails or is
    /// cancelled.
    /// </summary>
    bool restoringIAP;
    bool purchasingIAP;
    bool queryingIAP;

    DatabaseHubTransaction redeem = null;      // 현재 DB에 리딤을 하고 있는 Redeem Transaction
    /// <summary>
    /// redeemErrorCount counts failed redeem responses and resets on a full success. redeemError
    /// marks a failure that came during a purchase; it is cleared on success or when a restore list
    /// finishes.
    /// </summary>
    int redeemErrorCount = 0;
    bool redeemError = false;

    /// <summary>
    /// Registers the purchase callbacks on a TPShop_Unity, shows an updating view and initializes
    /// the store service. Success starts the product query, which ends in ProductQueried. Failure
    /// offers Retry, which runs this method again, or Cancel, which closes the dialog.
    /// </summary>
    void InitializeIAP()
    {
        // check compatebility
        if (tpshop == null)
            return;

        // initialize
        if (tpshop is TPShop_Unity)
        {
            (tpshop as TPShop_Unity)
                .SetPurchasingCallbacks(
                    Callback_purchaseStarted,
                    RedeemRecursive,
                    Callback_purchaseCanceled,
                    Callback_purchaseFailed
                );
        }

        ActivityView.Show(Locale.Strings.homeUpdating);

        tpshop.InitializeService(
            delegate(bool initialized, string message) 
            {
                if (initialized)
                {
                    queryingIAP = true;

                    // query game products
                    tpshop.QueryProducts(
                        IAPTable.Instance.CreateIdList(),
                        ProductQueried);
                }
                else
                {
                    ActivityView.Hide();

                    // The title carries this fixed code; the store's message and the support text
                    // are appended to the detail.
                    var errorCode = 6022; // Init 6.0 XX.22
                    var errorText = Locale.Strings.clientError;
                    var errorDetail = Locale.Strings.unableToInitIAPPurchase;

                    errorDetail += "\n" + message;
                    errorDetail += "\n" + ClientSettings.SupportMessage;

                    MsgBox.RetryCancel(
                        "["+ errorCode + "] " + errorText,
                        errorDetail,
                        InitializeIAP,
                        delegate()
                        {
                            Close();
                        });
                }
            });
    }

    /// <summary>
    /// Ends the product query and builds the store rows. VIP shops get the free VIP row first.
    /// Products are sorted by id with string.Compare, then filtered: the IAP shop keeps ThapPoint
    /// products and the VIP shop keeps VIP products. idx counts only kept products: sorted [a
    /// ThapPoint, b VIP, c ThapPoint] in the IAP shop gives a index 0 and c index 1.
    /// </summary>
    void ProductQueried(List<IAPProductInfo> products, bool recommendRecover)
    {
        queryingIAP = false;

        ActivityView.Hide();

        // Free VIP Item 추가
        if(shopType == EasyShopType.VIP || shopType == EasyShopType.ThapPoint_VIP)
        {
            AddFreeVIPItem();
        }

        // 유효한 products 정보가 있다면
        if(products != null)
        {
            products.Sort((IAPProductInfo a, IAPProductInfo b) =>
            {
                return string.Compare(a.productId, b.productId);
            });

            int idx = 0;

            // for each products
            foreach (IAPProductInfo product in products)
            {
                // IAP 팝업을 여는 경우, 게임 재화(TP)에 대해서만 화면에 표시
                if (shopType == EasyShopType.IAP && product.isThapPoint)
                {
                    // A foreach variable cannot be passed by ref, so it is copied to a local
                    // first.
                    IAPProductInfo local = product;
                    AddItem(idx++, ref local);
                }
                else if (shopType == EasyShopType.VIP && product.isVIP)
                {
                    IAPProductInfo local = product;
                    AddItem(idx++, ref local);
                }
            }
        }

        // Layout runs again because these rows and widgets arrived after InitializeShopItems had
        // already laid out an empty grid.
        itemsGrid.Reposition();
        currencyGrid.Reposition();
        AdjustCurrencyGrid();

        OnItemsReady();
    }

    /// <summary>
    /// OnClick 에서 처리
    /// IAP 를 실행한다.
    /// </summary>
    /// <param name="iapId"></param>
    void ExecuteIAP(string iapId)
    {
        // Dropped while busy. An unfinished earlier purchase in IAPHistory blocks new ones: a
        // warning appears and the recover button is shown instead.
        if (Processing)
            return;

		if (IAPHistory.HasHistory)
        {
            // IAPHistory 가 있으면 진행하지 않고 경고창을 띄운다.
            ShowIncompletedRedeemWarning();
        }
        else
        {
            // 정상 진행
            DoPurchaseAndRedeem(iapId);
        }
    }

    /// <summary>
    /// purchasingIAP is set before the store call, so Processing blocks other actions at once. The
    /// lambdas pass productId on for analytics; redeem results go to RedeemRecursive.
    /// </summary>
    void DoPurchaseAndRedeem(string productId)
    {
        // purchasing
        purchasingIAP = true;

        this.SendAnalytic(shopType, "IAP_Start", productId);

        tpshop.Purchase(
            productId,
            (t) => Callback_purchaseStarted(t, productId),
            RedeemRecursive,
            (s) => Callback_purchaseCanceled(s, productId),
            (s) => Callback_purchaseFailed(s, productId));
    }

    // Purchase Callbacks

    void Callback_purchaseStarted(DatabaseHubTransaction t, string productId)
    {
        // The transaction given when the purchase starts becomes redeem, which RedeemCallback
        // compares with each response.
        RedeemStarted(t);
    }

    void Callback_purchaseCanceled(string s, string productId)
    {
        // Cancel and failure are reported with the product id before the purchase state is
        // cleared.
        this.SendAnalytic(shopType, "IAP_Cancel", productId);
        PurchaseCancelCallback(s);
    }

    void Callback_purchaseFailed(string s, string productId)
    {
        this.SendAnalytic(shopType, "IAP_Fail", productId);
        PurchaseFailCallback(s);
    }

    // Redeem Callbacks

    void RedeemRecursive(RedeemResponse response)
    {
        // Retry after a failed redeem calls RedeemCallback again with this same response object;
        // this method sends no new request.
        RedeemCallback(response, () => RedeemRecursive(response));
    }

    void RedeemStarted(DatabaseHubTransaction transaction)
    {
        redeem = transaction;
    }

    void PurchaseCancelCallback(string message)
    {
        // Cancel clears the purchase flag and hides the activity view without showing a message.
        purchasingIAP = false;
        ActivityView.Hide();
    }

    /// <summary>
    /// Shown when IAPHistory still holds an unfinished purchase. It turns the recover button on so
    /// Restore can be run; the end of a restore sets the button from IAPHistory again.
    /// </summary>
    void ShowIncompletedRedeemWarning()
    {
        string error = Locale.Strings.previousPurchaseNotComplete;
        error += "\n" + ClientSettings.SupportMessage;
        MsgBox.OK(
            Locale.Strings.warning,
            error);

        // Temporarily visible until user recover purchase
        recoverButtonRoot.SetActive(true);
    }

    void PurchaseFailCallback(string message)
    {
        purchasingIAP = false;
        ActivityView.Hide();

        // The fixed code replaces the XXXXX placeholder in the detail and also appears in the
        // title; the store message and support text follow.
        int errorCode = 605; // Door 6.0 X.05
        string errorText = Locale.Strings.purchaseError;
        string errorDetail = Locale.Strings.purchaseError_msg;

        errorDetail = errorDetail.Replace("XXXXX", errorCode.ToString());
        errorDetail += "\n" + message;
        errorDetail += "\n" + ClientSettings.SupportMessage;

        MsgBox.OK(
            "[" + errorCode + "] " + errorText,
            errorDetail,
            null);
    }

    /// <summary>
    /// Acts only when the response belongs to the current redeem transaction; any other response is
    /// ignored. On success it confirms the redeem with the store and clears redeem. On failure it
    /// offers Retry, which runs onRetry, or Cancel, which clears the purchase, restore and redeem
    /// state.
    /// </summary>
    void RedeemCallback(RedeemResponse response, Action onRetry)
    {
        if (redeem == response.transaction)
        {
            // Redeem Successful
            if (response.ok)
            {
                if (response.extensionDays != null)
                {
                    Debug.Log("EXTEND " + response.extensionDays + " " + Locale.Strings.vip_days);
                }

                // A response marked notNeedRestore only hides the activity view. Otherwise the
                // flags and error state reset, currency widgets sync, and a message names the
                // ThapPoint gained or, if none, the VIP days added.
                if (response.notNeedRestore == true)
                {
                    ActivityView.Hide();
                }
                else
                {
                    purchasingIAP = false;
                    redeemErrorCount = 0;
                    redeemError = false;

                    CurrencyWidget.SyncAllWidgets();
                    CurrencyAmount.SyncAllWidgets();

                    ActivityView.Hide();
                    PlaySuccessSFX();

                    if (response.extensionDays != null)
                    {
                        Debug.Log("EXTEND " + response.extensionDays + " " + Locale.Strings.vip_days);
                    }

                    if (response.gainThapPoint != null)
                    {
                        string message = Locale.Strings.EasyShopDialog_BuySuccessMessage;
                        message = message.Replace("XXXXX", response.gainThapPoint + " " + Locale.Strings.TPs);
                        MsgBox.OK(Locale.Strings.success, message, null, true);
                    }
                    else if (response.extensionDays != null)
                    {
                        string message = Locale.Strings.EasyShopDialog_BuySuccessMessage;
                        message = message.Replace("XXXXX", "VIP " + response.extensionDays + " " + Locale.Strings.vip_days);
                        MsgBox.OK(Locale.Strings.success, message, null, true);
                    }
                }

                // Both success paths report the redeem and confirm it with the store. Clearing
                // redeem removes that term from Processing.
                this.SendAnalytic(shopType, "Redeem_Success", response.iapid);

                // Redeem Confirm
                tpshop.ConfirmRedeem(response.iapid);
                redeem = null;
            }
            // Redeem Failed
            else
            {
                // redeemError is set only when the failure arrives during a purchase.
                if (purchasingIAP)
                {
                    redeemError = true;
                }

                redeemErrorCount++;
                ActivityView.Hide();

                // A code of 0 is treated as no connection and replaced with a fixed code. Any
                // other code is kept and fills XXXXX, while YYYYY gets the lowercased recover or
                // redeem word, depending on whether a restore is running.
                int errorCode = response.errorcode;
                string errorText = string.Empty;
                string errorDetail = string.Empty;

                // No Connection
                if (errorCode == 0)
                {
                    errorCode = 601; // Door 6.0 X.01
                    errorText = Locale.Strings.connectionFailed;
                    errorDetail = Locale.Strings.connectionFailed_msg;
                }
                // Server Error
                else
                {
                    errorText = response.isclienterror ? Locale.Strings.clientError : Locale.Strings.serverError;

                    string restoreText = restoringIAP ? Locale.Strings.recover : Locale.Strings.redeem;
                    errorDetail = Locale.Strings.restoreIAPError_msg;
                    errorDetail = errorDetail.Replace("YYYYY", restoreText.ToLower());
                    errorDetail = errorDetail.Replace("XXXXX", errorCode.ToString());
                }

                this.SendAnalytic(shopType, "Redeem_Fail", response.iapid);

                errorDetail += "\n" + ClientSettings.SupportMessage;
                // Retry runs the caller's onRetry. Cancel clears every busy flag, so the dialog
                // can be used or closed again.
                MsgBox.RetryCancel(
                    "[" + errorCode + "] " + errorText,
                    errorDetail,
                    onRetry,
                    delegate()
                    {
                        purchasingIAP = false;
                        restoringIAP = false;
                        redeem = null;
                        ActivityView.Hide();
                    });
            }
        }
    }

    /// <summary>
    /// restoredCount counts the entries in the current run that were not marked notNeedRestore.
    /// When silentRecover is set, the activity view has no text and the nothing-restored message is
    /// skipped; Redeem_Restore clears it when a run ends.
    /// </summary>
    int restoredCount = 0;
    bool silentRecover = false;
    
    /// <summary>
    /// Refused while busy. Resets the count, sets restoringIAP and asks the store for recoverable
    /// transactions for every id in the IAP table. A list goes to RecoverStarting; an error goes to
    /// RecoverFailed.
    /// </summary>
    void Restore()
    {
        if (Processing)
            return;

        restoredCount = 0;

        // restoring
        restoringIAP = true;

        // query transaction to redeem
        tpshop.Recover(
            IAPTable.Instance.CreateIdList(),
            RecoverStarting,
            RecoverFailed);
    }

    void RecoverStarting(List<IAPProductRecoverInfo> toRestore)
    {
        // A null or empty list ends the restore with a message; otherwise the entries are redeemed
        // one at a time.
        if (toRestore == null || toRestore.Count == 0)
        {
            MsgBox.OK(
                    Locale.Strings.recover,
                    Locale.Strings.noTransactionToRecover);

            restoringIAP = false;
            ActivityView.Hide();
        }
        else
        {
            // Start redeem
            Redeem_Restore(toRestore);
        }
    }

    /// <summary>
    /// A store error during recovery clears the restore flag and shows the store's message.
    /// </summary>
    void RecoverFailed(string message)
    {
        restoringIAP = false;
        ActivityView.Hide();

        MsgBox.OK(Locale.Strings.recover, message);
    }

    /// <summary>
    /// Redeems the head of the list with the server and continues from the callback, so entries are
    /// handled in order, one at a time. With three entries that all succeed, the list shrinks 3, 2,
    /// 1, 0 and the run then ends. A failed entry stays at the head, and Retry calls this method
    /// again with the same list.
    /// </summary>
    void Redeem_Restore(List<IAPProductRecoverInfo> toRestore)
    {
        if (toRestore.Count == 0)
            return;

        ActivityView.Hide();

        // Any earlier activity view is hidden first; a silent run then shows one without text.
        if (silentRecover)
        {
            ActivityView.Show(null);
        }
        else
        {
            ActivityView.Show(Locale.Strings.recovering);

        }

        // The returned transaction is stored in redeem so that RedeemCallback accepts the matching
        // response.
        redeem = RedeemService.Purchase(
            toRestore[0].transactionId,
            toRestore[0].productId,
            toRestore[0].receipt,
            toRestore[0].signature,
            toRestore[0].originalJson,
            toRestore[0].developerPayload,
            true,
            delegate(RedeemResponse r)
            {
                // RedeemCallback runs first and handles the messages, the store confirmation and
                // failures; the code below moves through the list only on success.
                RedeemCallback(r, () => Redeem_Restore(toRestore));

                if (r.ok)
                {
                    // Entries marked notNeedRestore are completed and removed but not counted.
                    if (r.notNeedRestore == false)
                        restoredCount++;

                    // redeem success
                    IAPHistory.Complete(toRestore[0].history);
                    // The history entry is completed and the head removed before the next call, so
                    // that call sees the next entry.
                    toRestore.RemoveAt(0);

                    if (toRestore.Count > 0)
                    {
                        Redeem_Restore(toRestore);
                    }
                    else
                    {
                        // After the last entry, the restore state clears. A message reports the
                        // result, except in a silent run where nothing was counted. The recover
                        // button then follows whether IAPHistory still holds entries.
                        restoringIAP = false;
                        ActivityView.Hide();
                        redeemError = false;

                        if (restoredCount == 0)
                        {
                            if (silentRecover == false)
                            {
                                MsgBox.OK(
                                        Locale.Strings.recover,
                                        Locale.Strings.noItemToRecover);
                            }
                        }
                        else
                        {
                            MsgBox.OK(
                                    Locale.Strings.recover,
                                    Locale.Strings.recoverCompleted);
                        }

                        silentRecover = false;

                        recoverButtonRoot.SetActive(IAPHistory.HasHistory);
                    }
                }
            });
    }

    #endregion

    #region _Instantiate
    /// <summary>
    /// The one open dialog; _Instantiate sets it and Close clears it.
    /// </summary>
    private static EasyShopDialog _instance;
    public static EasyShopDialog Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// 다이얼로그 생성
    /// </summary>
    private static void _Instantiate(
        EasyShopType shopType,
        Conversion[] conversions,
        Action onClosed,
        EasyShopSession session)
    {
        // An open dialog is closed before the new one is created; Show has already returned if
        // that dialog was busy.
        if (_instance != null)
        {
            _instance.Close();
            _instance = null;
        }

        // The fields are assigned right after creation. Init reads them, and it runs from Start or
        // Update, which Unity calls after this method returns. A null session is replaced with a
        // new one.
        _instance = GlobalManager.instance.CreateEasyShop();
        _instance.onClosed = onClosed;
        _instance.shopType = shopType;
        _instance.conversions = conversions;
        _instance.session = session == null ? new EasyShopSession() : session;
    }

    #endregion

    #region Close
    /// <summary>
    /// Refused while busy or while a reward ad plays. Otherwise it clears the singleton, runs the
    /// close callback once, destroys all rows and currency widgets, and destroys this object
    /// immediately; OnDestroy then unregisters the back key.
    /// </summary>
    void Close()
    {
        if (Processing)
            return;
        if (getRewardButtonRoot.IsAdShowing)
            return;

        _instance = null;

        // onClosed
        if (onClosed != null)
        {
            onClosed();
            onClosed = null;
        }

        // items is null until InitializeShopItems runs, and allitems is created at the same
        // moment, so checking one covers both. A dialog closed during Init's mode checks destroys
        // only itself.
        if (items != null)
        {
            foreach (GameObject item in allitems)
                Destroy(item);
            allitems.Clear();
            items.Clear();
            items = null;
        }

        // destroy 
        if (currencyWidgets != null)
        {
            foreach (CurrencyWidget item in currencyWidgets)
                Destroy(item.gameObject);
            currencyWidgets.Clear();
            currencyWidgets = null;
        }

        DestroyImmediate(gameObject);
        _instance = null;
    }
    #endregion
}
