/*
 * Runs the guardian theme dialog: a list of themes where the selected one can be bought or
 * activated, and where its guardian slots can be edited, filled by summoning or fed an egg. Show
 * creates the dialog, publishes it as Instance and stores the close options. Awake fills the theme
 * grid and turns off other cameras, and Start picks the first theme to select. Select and the
 * state commands all end in RefreshUI, which picks the state, shows or hides each state's object
 * array by reflection and updates the sub-panels and buttons. OnDestroy turns the cameras back on,
 * saves the used theme and fires the close callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class GuardiansDialog : MonoBehaviour
{
    /// <summary>
    /// When true, a successful UseTheme closes the dialog instead of refreshing it; this includes
    /// the UseTheme that follows a purchase.
    /// </summary>
    private bool closeOnUse;
    /// <summary>
    /// Invoked at most once, from OnDestroy, and then cleared.
    /// </summary>
    private Action closeCallback;

    /// <summary>
    /// Each call replaces Instance with the newly created dialog; the two options are written onto
    /// it after GlobalManager returns it.
    /// </summary>
    public static GuardiansDialog Show(bool closeOnUse = false, Action closeCallback = null)
    {
        Instance = GlobalManager.instance.CreateGuardiansDialog();
        Instance.closeOnUse = closeOnUse;
        Instance.closeCallback = closeCallback;
        return Instance;
    }

	// Singlton Access
    public static GuardiansDialog Instance { get; private set; }

    public GuardiansDialogThemeGrid themesGrid;
    public GuardiansDialogThemePanel themePanel;
    public GuardiansDialogBuyButton buyButton;
    public GuardiansDialogUseButton useButton;
    public GuardiansDialogGuardianAdsPanel adsPanel;

    public GuardiansDialogGuardianGrid guardians;
    public GuardiansDialogSelectGuardianGrid selectGuardian;
    public GuardiansDialogSelectEggGrid selectEgg;
    public GuardiansDialogSelectGachaGrid selectGacha;
    public GuardianIncubating incubating;
    public GuardiansDialogGuardianInfo guardianInfo;
    public GuardiansDialogEggInfo eggInfo;
    public GuardiansDialogGachaInfo gachaInfo;
    public GameObject summonButton;

    // Objects shown per state, looked up by state name
    public GameObject[] Default_Own;
    /// <summary>
    /// GetField(string) finds only public fields, so these arrays must stay public and be named
    /// exactly like GuardiansDialogState members. On a mismatch GetField returns null, and that
    /// state's objects are no longer shown or hidden.
    /// </summary>
    public GameObject[] Default_Purchase;
    public GameObject[] Editing;
    public GameObject[] SelectEgg;
    public GameObject[] SelectGacha;

	// Selected slot, can be empty
    private GuardiansDialogGuardianItem _lastSelect = null;
    /// <summary>
    /// Assigning through this property, null included, re-runs CheckButtonsState via
    /// OnGuardianSelectChanged, so the summon button and the incubator follow the slot choice.
    /// </summary>
    public GuardiansDialogGuardianItem selectedSlot { 
        get
        {
            return _lastSelect;
        }
        set
        {
            _lastSelect = value;
            OnGuardianSelectChanged(_lastSelect);
        }
    }

	// Current State
    public GuardiansDialogState GuardiansDialogState { get; private set; }

	// Current theme ID
    string _selectedTheme = null;
    public string SelectedTheme 
    { 
        get
        {
            return _selectedTheme;
        }
        private set
        {
            _selectedTheme = value;
            // Clears the slot field directly rather than through selectedSlot, so no button check
            // runs here. Select then calls RefreshUI, which runs the check, unless the new id is
            // null or empty.
            _lastSelect = null;
        }
    }

	// Theme be used
    public string UsedTheme { get; private set; }

    void Awake()
    {
        // Back-button handling is registered here and removed in OnDestroy with the same Close
        // delegate.
        HardwareBack.Register(Close, -2);
        guardians.Setup();
        // Kept in allThemeIds so that Start can fall back to the first entry.
        allThemeIds = ProductsTable.Instance.GetSkinProducts(false, true, false, true);
        themesGrid.SetUp(allThemeIds);

        // Paired with EnableCameras in OnDestroy; only the cameras recorded here are turned back
        // on.
        DisableCameras();
    }

    void Start()
    {
        // The remembered theme becomes both the active theme and the selected one.
        if (string.IsNullOrEmpty(UserTheme.LastSelectedTheme) == false)
        {
            UsedTheme = UserTheme.LastSelectedTheme;
            Select(UserTheme.LastSelectedTheme);
            themesGrid.AutoMove();
        }
        else if (allThemeIds.Count > 0)
        {
            // With no remembered theme UsedTheme stays null, so the first theme is only selected.
            // If it is owned, its Use button is enabled because SelectedTheme differs from
            // UsedTheme.
            Select(allThemeIds[0].GetHashKey());
            themesGrid.AutoMove();
        }
        else
        {
            // With no themes to show, the dialog destroys itself.
            Close();
        }
    }

    void OnDestroy()
    {
        _lastSelect = null;
        EnableCameras();
        // If no theme was ever activated this saves null, and the next Start falls back to the
        // first theme.
        UserTheme.LastSelectedTheme = UsedTheme;
        // Cleared before the callback runs, so a callback that opens a new dialog through Show
        // does not have its new Instance wiped.
        Instance = null;
        if (closeCallback != null)
        {
            closeCallback();
            closeCallback = null;
        }
        HardwareBack.Unregister(Close);
    }

    /// <summary>
    /// Theme products loaded once in Awake; the grid and the fallback in Start use the same list.
    /// </summary>
    List<DdbItem> allThemeIds;
    /// <summary>
    /// With backToInitialState true, the state is recomputed from the selected theme. Usable themes
    /// get Default_Own. VIP-only free themes get Default_Purchase with both buttons disabled. Other
    /// themes get Default_Purchase with a priced buy button and the guardian ads. With false, the
    /// state left by ChangeState is kept. In either case the matching object array is shown and the
    /// shared panels are refreshed.
    /// </summary>
    public void RefreshUI(bool backToInitialState = true)
    {
        if (backToInitialState)
        {
            if (ProductsTable.Instance.IsSkinValidToUse(SelectedTheme))
            {
                GuardiansDialogState = GuardiansDialogState.Default_Own;
            }
            else if (ProductsTable.Instance.IsFreeSkinForVIPOnly(SelectedTheme))
            {
                useButton.DisableButton_NoVIP();
                buyButton.DisableButton_NoVIP();
                adsPanel.SetTheme(Theme.Get(SelectedTheme));
                GuardiansDialogState = GuardiansDialogState.Default_Purchase;
            }
            else
            {
                buyButton.EnableButton(SelectedTheme);
                adsPanel.SetTheme(Theme.Get(SelectedTheme));
                GuardiansDialogState = GuardiansDialogState.Default_Purchase;
            }
        }

        // Show objects that should be shown
        var field = this.GetType().GetField(GuardiansDialogState.ToString());
        if (field != null)
        {
            var currentStateObjects = (GameObject[])field.GetValue(this);
            if (currentStateObjects != null)
            {
                foreach (var objInCurrentState in currentStateObjects)
                {
                    objInCurrentState.SetActive(true);
                }

                // Collects the current state's objects so that the loop below does not hide any
                // that also belong to another state.
                var showObjectSet = new List<GameObject>(currentStateObjects);

                // Hides the objects of every other state. Example: a back button listed in both
                // Editing and SelectEgg stays active when switching from Editing to SelectEgg,
                // while objects listed only in Editing are hidden.
                foreach (var anyState in Enum.GetValues(typeof(GuardiansDialogState)))
                {
                    if ((GuardiansDialogState)anyState == GuardiansDialogState)
                    {
						// Ignore current
                        continue;
                    }

                    var anyStateField = this.GetType().GetField(anyState.ToString());
                    if (anyStateField != null)
                    {
                        var anyStateObjects = (GameObject[])anyStateField.GetValue(this);
                        if (anyStateObjects != null)
                        {
                            foreach (var objInAnyState in anyStateObjects)
                            {
                                if (showObjectSet.Contains(objInAnyState))
                                {
                                    continue;
                                }
                                objInAnyState.SetActive(false);
                            }
                        }
                    }
                }
            }
        }

        // The state-specific panels are given the theme only while their own state is active.
        if (GuardiansDialogState == GuardiansDialogState.Editing)
        {
            selectGuardian.SetTheme(Theme.Get(SelectedTheme));
        }

        if (GuardiansDialogState == GuardiansDialogState.SelectEgg)
        {
            selectEgg.SetTheme(SelectedTheme);
        }

        if (GuardiansDialogState == GuardiansDialogState.SelectGacha)
        {
            // track
            MeldaniaAnalyticsTagManager.TrackEventTheme("open gacha shop", Theme.Get(SelectedTheme).ToString());
            selectGacha.SetTheme(SelectedTheme);
        }

        // These panels are refreshed in every state, after the visibility pass.
        themePanel.SetTheme(Theme.Get(SelectedTheme));
        guardians.SetTheme(SelectedTheme);
        incubating.Setup(Theme.Get(SelectedTheme));
        CheckButtonsState();
        themesGrid.RefreshUI();
    }

    void CheckButtonsState()
    {
        // && binds tighter than ||, so the summon button shows in two cases. The first is when the
        // active theme is viewed in Default_Own with no slot selected or an empty one. The second
        // is whenever selectGuardian.IsShowingSummonAd is true, whatever else holds. Example:
        // viewing a theme that is not active while that ad shows still shows the button.
        summonButton.SetActive(SelectedTheme == UsedTheme && GuardiansDialogState == GuardiansDialogState.Default_Own && (selectedSlot == null || selectedSlot.GuardianInstance.IsValid == false) || selectGuardian.IsShowingSummonAd);
        // The incubator uses the same Default_Own and empty-slot condition, but does not require
        // the viewed theme to be the active one.
        incubating.gameObject.SetActive(GuardiansDialogState == GuardiansDialogState.Default_Own && (selectedSlot == null || selectedSlot.GuardianInstance.IsValid == false));
        // Use is offered only for an owned theme that is not already active; every other case
        // shows the disabled "using" look.
        if (GuardiansDialogState == GuardiansDialogState.Default_Own && SelectedTheme != UsedTheme)
        {
            useButton.EnableButton();
        }
        else
        {
            useButton.DisableButton_Using();
        }
    }

    public void OnGuardianSelectChanged(GuardiansDialogGuardianItem item)
    {
        CheckButtonsState();
    }

    /// <summary>
    /// Destroying the GameObject triggers OnDestroy, which does all of the cleanup.
    /// </summary>
    public void Close()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Only stores the state. Callers follow with RefreshUI(false), because RefreshUI(true) would
    /// overwrite the state with the initial one.
    /// </summary>
    public void ChangeState(GuardiansDialogState state)
    {
        GuardiansDialogState = state;
    }

    /// <summary>
    /// A null or empty id still clears SelectedTheme and the selected slot, but skips the refresh.
    /// </summary>
    public void Select(string themeProductId)
    {
        SelectedTheme = themeProductId;

        if (string.IsNullOrEmpty(SelectedTheme))
        {
            return;
        }

        RefreshUI();
    }

    /// <summary>
    /// Tracks the old and new display names as "old&gt;&gt;new" and makes the selected theme
    /// UsedTheme. It saves the theme at once rather than waiting for OnDestroy, then closes or
    /// refreshes according to closeOnUse.
    /// </summary>
    public void UseTheme()
    {
        if (string.IsNullOrEmpty(SelectedTheme))
        {
            return;
        }

        // Tracking
        string usedThemePath = ProductsTable.Instance.GetDisplayName(UsedTheme) + ">>" + ProductsTable.Instance.GetDisplayName(SelectedTheme);
        MeldaniaAnalyticsTagManager.TrackEventTheme("activate theme", usedThemePath);
        UsedTheme = SelectedTheme;
        UserTheme.LastSelectedTheme = UsedTheme;
        if(closeOnUse)
        {
            Close();
        }
        else {
            RefreshUI();
        }
    }

    /// <summary>
    /// Builds a confirmation message for the selected theme and, on Yes, purchases the theme and
    /// activates it through UseTheme. Themes that are not fragment-exchangeable are checked for
    /// currency before the prompt; fragment themes are not. The Yes handler rechecks currency for
    /// both kinds.
    /// </summary>
    public void BuyTheme()
    {
        // invalid theme
        if (string.IsNullOrEmpty(SelectedTheme) || !Theme.IsValidTheme(SelectedTheme))
        {
            return;
        }

        // Valid theme
        Theme theme = Theme.Get(SelectedTheme);

        string message = string.Empty;
        string themeName = theme.Name;
        int ownedFragment = theme.Fragment.AmountOwnCapped;
        string price_unit_string = string.Empty;
        string price_unit_TP = string.Empty;
        var yesLabel = Locale.Strings.yes;
        var noLabel = Locale.Strings.no;
        int price = 0;

        // Currency Type
        switch (theme.FullPrice.ConversionAttribute.conversionKey)
        {
            case ConversionKey.ThapCoin:
                {
                    price_unit_string = Locale.Strings.TCs;
                    price = ProductsTable.Instance.GetSkinPurchaseTCPrice(SelectedTheme);
                    price_unit_TP = Locale.Strings.TCs;
                }
                break;

            case ConversionKey.ThapPoint:
                {
                    price_unit_string = Locale.Strings.TPs;
                    price = ProductsTable.Instance.GetSkinPurchaseTPPrice(SelectedTheme);
                    price_unit_TP = Locale.Strings.TPs;
                }
                break;
        }

        // If the theme is not fragment-exchangable
        if (!theme.IsFragmentExchangable)
        {
            // IsEnoughCurrency shows its own shortage prompt, so returning here shows no
            // confirmation.
            if (IsEnoughCurrency(theme) == false)
            {
                return;
            }
            else
            {
                // XXXXX and YYYYY are placeholders in the localized text; they are replaced by the
                // theme name and by the price with its unit.
                message = Locale.Strings.GuardianDialog_buyStation_message_normal
                    .Replace("XXXXX", themeName)
                    .Replace("YYYYY", price + " " + price_unit_string);
            }
        }
        else // if the theme is fragment-exchangable
        {
            // Already get enough fragments
            if (theme.Fragment.HasEnoughFragmentsToExchange)
            {
                // buy theme confirm
                message = Locale.Strings.GuardianDialog_buyStation_message_fragment_enough.Replace("XXXXX", themeName);
            }
            else
            {
                // To purchase fragment
                message = Locale.Strings.GuardianDialog_buyStation_message_fragment_notenough
                .Replace("XXXXX", "[FF0000]" + theme.Fragment.AmountNeededMoreToExchange + "[FFFFFF]")
                .Replace("YYYYY", theme.DiscountedPrice.Value + " " + price_unit_TP + " [FFFFFF]");
            }
        }


        MsgBox.TwoOptions(Locale.Strings.GuardianDialog_buyStation_header,
             message,
             yesLabel, 
             noLabel, 
             () =>
             {
                 // recheck currency
                 if (!IsEnoughCurrency(theme))
                 {
                     return;
                 }

                 // Buy theme checkmart
                 ProductPurchase.Purchase(SelectedTheme, (ProductPurchaseResponse r) =>
                     {
                         if (r.ok)
                         {
                             // For fragment themes the tracked label says how far the user was
                             // before buying, using the count captured when the prompt was built.
                             // Example: owning 3 of 10 fragments gives 3 / 10 * 100 = 30, tracked
                             // as "30%".
                             if (theme.Fragment.AmountRequiredToExchange > 0)
                             {
                                 float before_percentage = 0;
                                 if (ownedFragment == 0)
                                 {
                                     before_percentage = 0;
                                 }
                                 else
                                 {
                                     before_percentage = (float)ownedFragment / theme.Fragment.AmountRequiredToExchange * 100;
                                 }
                                
                                 // track
                                 MeldaniaAnalyticsTagManager.TrackEventTheme("buy theme with fragment " + before_percentage + "%",
                                    ProductsTable.Instance.GetDisplayName(SelectedTheme), price, theme.FullPrice.ConversionAttribute.conversionKey.ToString());
                             }
                             else
                             {
                                 // track
                                 MeldaniaAnalyticsTagManager.TrackEventTheme("buy theme",
                                    ProductsTable.Instance.GetDisplayName(SelectedTheme), price, theme.FullPrice.ConversionAttribute.conversionKey.ToString());
                             }

                             // A successful purchase activates the theme at once, which closes the
                             // dialog when closeOnUse is set.
                             UseTheme();
                         }
                         else
                         {
                             // On failure the dialog is redrawn in its initial state for the same
                             // theme.
                             RefreshUI();
                         }
                     });
             }, 
             null,
             false, 
             null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
    }

    /// <summary>
    /// Returns true when the account balance covers the theme's DiscountedPrice in its currency. On
    /// a shortage it tracks the event, shows a prompt offering the matching shop through
    /// EasyShopDialog and returns false.
    /// </summary>
    bool IsEnoughCurrency(Theme theme)
    {
        if(theme.FullPrice.ConversionAttribute.conversionKey == ConversionKey.ThapCoin)
        {
            int coinPrice = theme.DiscountedPrice.Value;

            // Example: a balance of 80 against a price of 100 takes this branch, while a balance
            // of exactly 100 passes.
            if(AccountPortal.CurrentAccountThapCoin < coinPrice)
            {
                string priceUnitString = "coin";

                // track
                MeldaniaAnalyticsTagManager.TrackEventTheme("not enough money", ProductsTable.Instance.GetDisplayName(SelectedTheme),
                    coinPrice, priceUnitString);

                string message = Locale.Strings.themeShopDialog_CurrencyNotEnough;
                message = message.Replace("XXXXX", Locale.Strings.TCs);

                // track
                MeldaniaAnalyticsTagManager.TrackEventTheme("not enough money", ProductsTable.Instance.GetDisplayName(SelectedTheme),
                    coinPrice, priceUnitString);

                MsgBox.TwoOptions(Locale.Strings.notEnoughName.Replace("XXXXX", Locale.Strings.TCs),
                        message,
                        Locale.Strings.shop_tcShop,
                        "[BDBDBD]" + Locale.Strings.cancel,
                        () =>
                        {
                            // track msg box confirm
                            MeldaniaAnalyticsTagManager.TrackEventTheme("recharge confirm", ProductsTable.Instance.GetDisplayName(SelectedTheme),
                                coinPrice, priceUnitString);

                            EasyShopDialog.Show(ConversionKey.ThapCoin);
                        },
                        () =>
                        {
                            // track
                            MeldaniaAnalyticsTagManager.TrackEventTheme("recharge cancel", ProductsTable.Instance.GetDisplayName(SelectedTheme),
                                coinPrice, priceUnitString);
                        },
                        true, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);

                return false;
            }
            else
            {
                return true;
            }
        }
        else if(theme.FullPrice.ConversionAttribute.conversionKey == ConversionKey.ThapPoint)
        {
            int gemPrice = theme.DiscountedPrice.Value;

            if (AccountPortal.CurrentAccountThapPoint < gemPrice)
            {
                string priceUnitString = "gem";

                // track
                MeldaniaAnalyticsTagManager.TrackEventTheme("not enough money", ProductsTable.Instance.GetDisplayName(SelectedTheme),
                    gemPrice, priceUnitString);

                string message = Locale.Strings.themeShopDialog_CurrencyNotEnough;
                message = message.Replace("XXXXX", Locale.Strings.TPs);

                MsgBox.TwoOptions(Locale.Strings.notEnoughName.Replace("XXXXX", Locale.Strings.TPs),
                        message,
                        Locale.Strings.shop_tpShop,
                        "[BDBDBD]" + Locale.Strings.cancel,
                        () =>
                        {
                            // track msg box confirm
                            MeldaniaAnalyticsTagManager.TrackEventTheme("recharge confirm", ProductsTable.Instance.GetDisplayName(SelectedTheme),
                                gemPrice, priceUnitString);

                            EasyShopDialog.Show(ConversionKey.ThapPoint);
                        },
                        () =>
                        {
                            MeldaniaAnalyticsTagManager.TrackEventTheme("recharge cancel", ProductsTable.Instance.GetDisplayName(SelectedTheme),
                                gemPrice, priceUnitString);
                        },
                        true, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);

                return false;
            }
            else
            {
                return true;
            }
        }

        // Currencies other than the two handled keys count as not enough.
        return false;
    }

    List<Camera> disabledCameras;
    /// <summary>
    /// Turns off every enabled camera, and its UICamera component, except cameras whose culling
    /// mask is exactly one of the listed layers. The cameras it disables are remembered for
    /// EnableCameras, and the PreGameDialog is hidden.
    /// </summary>
    private void DisableCameras()
    {
        disabledCameras = new List<Camera>();
        Camera[] cams = GameObject.FindObjectsOfType<Camera>();
        foreach (Camera cam in cams)
        {
            // The test is equality, so a camera that sees only Default is kept, while one whose
            // mask covers Default plus any other layer is disabled.
            if (cam.cullingMask == 1 << LayerMask.NameToLayer("PreGameDialog")) continue;
            if (cam.cullingMask == 1 << LayerMask.NameToLayer("PreGameDialog2")) continue;
            if (cam.cullingMask == 1 << LayerMask.NameToLayer("PreGameDialog3")) continue;
            if (cam.cullingMask == 1 << LayerMask.NameToLayer("2D Background")) continue;
            if (cam.cullingMask == 1 << LayerMask.NameToLayer("Default")) continue;
            if (cam.cullingMask == 1 << LayerMask.NameToLayer("ParticleBackground")) continue;
            if (cam.cullingMask == 1 << LayerMask.NameToLayer("Tutorial")) continue;
            if (cam.cullingMask == 1 << LayerMask.NameToLayer("3D Scene Notes")) continue;
            // Cameras that were already off are not recorded, so EnableCameras will not turn them
            // on.
            if (cam.enabled) // only disable if they are active in the first place
            {
                cam.enabled = false;
                UICamera uicam = cam.GetComponent<UICamera>();
                if (uicam != null)
                {
                    uicam.enabled = false;
                }
                disabledCameras.Add(cam);
            }
        }

        if (PreGameDialog.Instance != null)
        {
            PreGameDialog.Instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows PreGameDialog again and re-enables only the recorded cameras that still exist in the
    /// scene. It then empties the list, so a second call changes no cameras.
    /// </summary>
    private void EnableCameras()
    {
        if (PreGameDialog.Instance != null)
        {
            PreGameDialog.Instance.gameObject.SetActive(true);
        }
        // The list is null if DisableCameras never ran.
        if (disabledCameras == null)
        {
            return;
        }
        Camera[] cams = GameObject.FindObjectsOfType<Camera>();
        foreach (Camera cam in cams)
        {
            if (disabledCameras.Contains(cam))
            {
                cam.enabled = true;
                UICamera uicam = cam.gameObject.GetComponent<UICamera>();
                if (uicam != null)
                {
                    uicam.enabled = true;
                }
            }
        }
        disabledCameras.Clear();
    }
}
