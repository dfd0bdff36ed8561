/*
 * Starts songs for the player by choosing how a level can be played (pass, ownership, free quota,
 * or an arcade charge in TP, TC or tickets), checking that the account can afford it, and then
 * calling TheGame.Load. PredictPlayMode picks the mode and ValidatePlayable checks the product's
 * state and the balances. The obsolete DoClientPlay builds a dialog of buttons from both, while
 * the StartGame_ methods run the same checks for one chosen currency. Request sends the play
 * request to the server as a queued transaction and accepts the reply only when its play code
 * matches a hash of its request id; Handle then stores that id and the new balances. The single
 * currentTransaction field blocks a second Request until the first reply arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PlayRequest
{

    /// <summary>
    /// Request sets this just before the transaction is enqueued and clears it at the start of the
    /// reply callback, so it is non-null only while a play request is in flight.
    /// </summary>
    static DatabaseHubTransaction currentTransaction;
    /// <summary>
    /// Holds at most the ten most recent accepted play request ids, oldest at the head; Handle
    /// drops the head when a new id would make eleven.
    /// </summary>
    static Queue<string> usedRequestIds = new Queue<string>();
    /// <summary>
    /// Request refuses to start another play request, with code 2001, while this is true.
    /// </summary>
    public static bool IsTransactioning
    {
        get
        {
            return (currentTransaction != null);
        }
    }


    /// <summary>
    /// Shows a single OK dialog for a validation failure. The code appears in brackets before the
    /// title and replaces the XXXXX token in the message, and the support text is appended on a new
    /// line. Callers pass their notPlay action as onOk.
    /// </summary>
    static void DoClientPlayClientError(int errorcode, string errormessage, Action onOk)
    {
        var title = Locale.Strings.clientError;
        var message = Locale.Strings.unableToStartGame.Replace("XXXXX", errorcode.ToString());
        message = message + '\n' + ClientSettings.SupportMessage;
        MsgBox.OK("[" + errorcode + "] " + title, message
            , onOk);
    }



    /// <summary>
    /// Overload with no pre-game items.
    /// </summary>
    [Obsolete]
    public static void DoClientPlay(bool isThapsterMode, string levelId, string shoppingBackScreen, Action buyAction, string overrideInfoBackScreen, bool showInfo, bool showBuy, Action notPlay)
    {
        DoClientPlay(isThapsterMode, levelId, shoppingBackScreen, buyAction, overrideInfoBackScreen, showInfo, showBuy, notPlay, null);
    }

    /// <summary>
    /// Builds the play dialog for one level. Expired products and beta-locked accounts get an info
    /// box and stop. Otherwise the predicted play mode decides the buttons: Cancel comes first,
    /// then either a ticket button (Thapster mode) or TP and TC buttons for Arcade, or one play
    /// button for Free, Purchased and Pass. Each paying button validates again when pressed, then
    /// loads the game, offers the shop, or shows a client error.
    /// </summary>
    [Obsolete]
    public static void DoClientPlay(bool isThapsterMode, string levelId, string shoppingBackScreen, Action buyAction, string overrideInfoBackScreen, bool showInfo, bool showBuy, Action notPlay, PreGameItemMeta[] items)
    {
        if (ProductsTable.Instance.IsExpired(isThapsterMode, levelId, false))
        {
            // notPlay is the only action here, so dismissing the expiry notice reports that no
            // game was started.
            MsgBox.Show(Locale.Strings.expired, Locale.Strings.songRemovedFromGame, new string[]
            {
                Locale.Strings.ok
            }, new Action[]
            {
                notPlay
            });
            return;
        }
        if (!ClientSettings.IsAccountCanPlayBeta)
        {
            MsgBox.OK(Locale.Strings.betaLocked, Locale.Strings.betaLocked_msg);
            return;
        }
        // Labels and actions are always added in pairs, so index N of msgs belongs with index N of
        // callbacks when both arrays are handed to MsgBox.Show.
        List<string> msgs = new List<string>();
        List<Action> callbacks = new List<Action>();
        msgs.Add(Locale.Strings.playRequestCancel);
        callbacks.Add(notPlay);
        string productName = ProductsTable.Instance.GetDisplayName(levelId);
        // Arcade modes charge per play and get currency buttons; Free, Purchased and Pass need no
        // balance check and share a single play button.
        string playMode = PredictPlayMode(isThapsterMode, levelId);
        if (playMode == "Arcade" || playMode == "DcArcade")
        {
            if (isThapsterMode)
            {
                string mark = "[46C7C7]";
                string btnText = mark + ProductsTable.Instance.GetThapsterModeTicket(levelId) + " Ticket";
                msgs.Add(btnText);
                // Validation runs when the button is pressed rather than when the dialog is built,
                // so the balance is checked as it stands at that moment.
                callbacks.Add(() =>
                {
                    string errormessage;
                    bool notEnoughThap;
                    int errorcode;
                    if (!ValidatePlayable(isThapsterMode, levelId, "tmticket", out errormessage, out errorcode, out notEnoughThap))
                    {
                        // Too few tickets brings a Yes/No offer. Yes fades out and loads
                        // ShoppingScreen with shoppingBackScreen as its return target; No runs
                        // notPlay.
                        if (notEnoughThap)
                        {
                            MsgBox.YesNo(Locale.Strings.play, Locale.Strings.notEnoughTicket, delegate
                            {
                                ScreenFader.FadeIn(4, delegate
                                {
                                    ShoppingScreen.overrideBackScreen = shoppingBackScreen;
                                    UnityEngine.SceneManagement.SceneManager.LoadScene(typeof(ShoppingScreen).Name);
                                });
                            }, notPlay);
                            return;
                        }
                        else
                        {
                            DoClientPlayClientError(errorcode, errormessage, notPlay);
                            return;
                        }
                    }
                    // Ticket plays load as paid with the tmticket currency.
                    TheGame.Load(levelId, true, "tmticket", items: items);
                });
            }
            else
            {
                // The TP button depends on shopping being enabled, and the TC button on the
                // product allowing ThapCoin. With neither, Cancel is the only button in the
                // non-Thapster arcade branch.
                bool shoppingEnabled = ClientSettings.IsShoppingEnabled;
                bool isAllowThapCoin = ProductsTable.Instance.IsAllowThapCoin(levelId);
                int discountTp = ProductsTable.Instance.GetDiscountedArcadeThapPoint(levelId);
                if (shoppingEnabled)
                {
                    // The TP price shown is the discounted one, the same value ValidatePlayable
                    // compares with the balance.
                    string strTP = discountTp.ToString();
                    string btnText = Locale.Strings.playRequestUseTP;
                    btnText = btnText.Replace("YYYYY", strTP);
                    msgs.Add(btnText);
                    callbacks.Add(() =>
                    {
                        string errormessage;
                        bool notEnoughThap;
                        int errorcode;
                        if (!ValidatePlayable(isThapsterMode, levelId, "tp", out errormessage, out errorcode, out notEnoughThap))
                        {
                            if (notEnoughThap)
                            {
                                MsgBox.YesNo(Locale.Strings.play, Locale.Strings.playRequestNotEnoughTP, delegate
                                {
                                    ScreenFader.FadeIn(4, delegate
                                    {
                                        ShoppingScreen.overrideBackScreen = shoppingBackScreen;
                                        UnityEngine.SceneManagement.SceneManager.LoadScene(typeof(ShoppingScreen).Name);
                                    });
                                }, notPlay);
                                return;
                            }
                            else
                            {
                                DoClientPlayClientError(errorcode, errormessage, notPlay);
                                return;
                            }
                        }
                        TheGame.Load(levelId, true, "tp", items: items);
                    });
                }
                if (isAllowThapCoin)
                {
                    string strTC = ProductsTable.Instance.GetArcadeThapCoin(levelId).ToString();
                    string btnText = Locale.Strings.playRequestUseTC;
                    btnText = btnText.Replace("YYYYY", strTC);
                    msgs.Add(btnText);
                    callbacks.Add(() =>
                    {
                        string errormessage;
                        bool notEnoughThap;
                        int errorcode;
                        if (!ValidatePlayable(isThapsterMode, levelId, "tc", out errormessage, out errorcode, out notEnoughThap))
                        {
                            // Unlike the TP and ticket cases, a TC shortfall only shows an OK
                            // notice with no link to the shop.
                            if (notEnoughThap)
                            {
                                MsgBox.OK(Locale.Strings.play, Locale.Strings.playRequestNotEnoughTC, notPlay);
                                return;
                            }
                            else
                            {
                                DoClientPlayClientError(errorcode, errormessage, notPlay);
                                return;
                            }
                        }
                        // TC plays load with isPaid false, while TP and ticket plays pass true.
                        TheGame.Load(levelId, false, "tc", items: items);
                    });
                }
            }
        }
        else
        {
            // The defaults cover Pass. Purchased sets isPaid, and a Free level in the FSD
            // promotion switches the currency to fsd.
            bool isPaid = false;
            string currency = "free";
            if (playMode == "Free")
            {
                int freeLimit = ProductsTable.Instance.GetFreeDailyLimit(levelId);
                int playCount = AccountPlaysTable.Instance.GetPlayCount(levelId, "FreePlay");
                // All three Free sub-cases show the same label and differ only in currency: fsd
                // when a daily limit is set and the level is in the FSD promotion, otherwise free.
                if (freeLimit > 0)
                {
                    if (Promotions.IsFSD(levelId))
                    {
                        msgs.Add(Locale.Strings.playRequestFreePlay);
                        currency = "fsd";
                    }
                    else
                    {
                        msgs.Add(Locale.Strings.playRequestFreePlay);
                    }
                }
                else
                {
                    msgs.Add(Locale.Strings.playRequestFreePlay);
                }
            }
            else if (playMode == "Purchased")
            {
                isPaid = true;
                msgs.Add(Locale.Strings.play);
            }
            else if (playMode == "Pass")
            {
                isPaid = false;
                msgs.Add(Locale.Strings.play);
            }
            // One play callback covers all three modes and captures isPaid and currency as they
            // were set above.
            callbacks.Add(() =>
            {
                TheGame.Load(levelId, isPaid, currency, items: items);
            });
        }
        // Pads both lists with nulls up to three entries. They hold at most three at this point
        // (Cancel plus TP and TC), so afterwards there are exactly three. For example, a Purchased
        // level has Cancel and Play, so 4 - 2 - 1 = 1 null pair is added.
        int emptyMsgCount = 4 - msgs.Count - 1;
        for (int i = 0; i < emptyMsgCount; i++)
        {
            msgs.Add(null);
            callbacks.Add(null);
        }
        // The Info button becomes the fourth entry unless showInfo is false or the song info
        // screen is already the loaded scene.
        bool isInfoValid = (showInfo && msgs.Count < 4 && UnityEngine.Application.loadedLevelName != typeof(SongInfoScreen).Name);
        if (isInfoValid)
        {
            msgs.Add("[FFE87C]" + Locale.Strings.playRequestInfo);
            callbacks.Add(() =>
                {
                    ScreenFader.FadeIn(2, () =>
                    {
                        SongInfoScreen.productId = levelId;
                        // Info returns to overrideInfoBackScreen when one is given, otherwise to
                        // the scene that is loaded when the fade callback runs.
                        SongInfoScreen.overrideBackScreen = string.IsNullOrEmpty(overrideInfoBackScreen) ? UnityEngine.Application.loadedLevelName : overrideInfoBackScreen;
                        UnityEngine.SceneManagement.SceneManager.LoadScene(typeof(SongInfoScreen).Name);
                    });
                });
        }

        string warningForTitle = null;
        // Expiry warnings appear only for levels the player does not own, and only when the expire
        // date string parses.
        if (!InventoryTable.Instance.HasProduct(levelId))
        {
            string expire = ProductsTable.Instance.GetExpireDate(true, levelId);
            if (!string.IsNullOrEmpty(expire))
            {
                DateTime time;
                bool validtime = DateTimeLib.TryParseDateString(expire, out time);
                if (validtime)
                {
                    TimeSpan timeLeft = time - DateTimeLib.ThapsterTime;
                    // A day is added to the difference, so an expire moment 10 hours away is
                    // reported as 34 hours.
                    timeLeft = timeLeft.Add(TimeSpan.FromDays(1));
                    string str = DateTimeLib.GetTimeSpanString(timeLeft, 15);
                    // An empty span string suppresses the warning entirely; the buy hint is added
                    // only when ProductPurchase reports the level as buyable.
                    if (!string.IsNullOrEmpty(str))
                    {
                        warningForTitle = Locale.Strings.expireWarning1;
                        warningForTitle = warningForTitle.Replace("XXXXX", "\"" + str + "\"");
                        if (ProductPurchase.IsBuyable(isThapsterMode, levelId))
                        {
                            warningForTitle += "\n[AAFC57]" + Locale.Strings.expireWarning2;
                        }
                    }
                }
            }
        }
        // The title names the current difficulty. The message puts the quoted song name into the
        // XXXXX token of the play request text, with any expiry warning above it.
        string title = Locale.Strings.play + " (" + GameModeKeys.GetLevelName(TheGame.Difficulty) + ")";
        string msg_SongName = "\"" + productName + "\"";
        string msg_PlayRequest = Locale.Strings.playRequest;
        msg_PlayRequest = msg_PlayRequest.Replace("XXXXX", msg_SongName);
        string msg = "[FFFFFF]" + msg_PlayRequest;
        if (!string.IsNullOrEmpty(warningForTitle))
        {
            msg = warningForTitle + "\n" + msg;
        }
        if (playMode == "Arcade" || playMode == "DcArcade")
        {
            // With no TC option, shopping off and the free limit reached, the title and message
            // are replaced outright and the expiry warning is dropped. When only the free limit is
            // reached, a notice is appended instead.
            if (!ProductsTable.Instance.IsAllowThapCoin(levelId) && !ClientSettings.IsShoppingEnabled && AccountPlaysTable.Instance.ReachedFreeLimit(levelId))
            {
                title = "Free limit reached";
                msg = "You can play \"" + productName + "\" again tomorrow.";
            }
            else if (AccountPlaysTable.Instance.ReachedFreeLimit(levelId))
            {
                msg = msg + "\n[FFE87C]" + Locale.Strings.freeLimitReached;
            }
        }
        else if (playMode == "Free")
        {
            // A positive daily limit adds the remaining free quota, placed into the ZZZZZ token of
            // the inform text.
            int freeLimit = ProductsTable.Instance.GetFreeDailyLimit(levelId);
            if (freeLimit > 0)
            {
                int playCount = AccountPlaysTable.Instance.GetPlayCount(levelId, "FreePlay");
                string freeLimitRemaining = Locale.Strings.freeLimitInform;

                freeLimitRemaining = freeLimitRemaining.Replace("ZZZZZ", "[FFFFFF]" + ProductsTable.Instance.GetFreeQuotaLeft(levelId) + "[AAFC57]");

                msg = msg + "\n[AAFC57]" + freeLimitRemaining;
            }
        }
        MsgBox.Show(title, msg, msgs.ToArray(), callbacks.ToArray());
    }

    /// <summary>
    /// Shared gate for the StartGame_ methods. Thapster mode (when TheGame.IsThapsterMode has a
    /// value and it is true) requires account level 1 or more, and the account must be allowed to
    /// play the beta. Each failure shows its own OK box and returns false.
    /// </summary>
    static bool CheckRequirement()
    {
        if (TheGame.IsThapsterMode != null
            && TheGame.IsThapsterMode.Value
            && AccountPortal.CurrentAccountLevel < 1)
        {
            string msg = Locale.Strings.thapsterModeLevelLimit;
            // The level shown in the message is the same 1 used in the check above, so the two
            // must change together.
            msg = msg.Replace("XXXXX", 1.ToString());
            MsgBox.OK("Thapster Mode", msg);
            return false;
        }
        if (!ClientSettings.IsAccountCanPlayBeta)
        {
            MsgBox.OK(Locale.Strings.betaLocked, Locale.Strings.betaLocked_msg);
            return false;
        }
        return true;

    }

    /// <summary>
    /// Trial plays skip ValidatePlayable here and load unpaid with the trial currency; starting
    /// runs just before the load.
    /// </summary>
    public static void StartGame_TrialPlay(string levelId,
        Action starting = null)
    {
        if (!CheckRequirement()) return;
        bool isPaid = false;
        string currency = "trial";
        if (starting != null)
            starting();
        TheGame.Load(levelId, isPaid, currency);
    }

    /// <summary>
    /// Free plays load unpaid. As in DoClientPlay, a level with a daily limit that is in the FSD
    /// promotion uses the fsd currency.
    /// </summary>
    public static void StartGame_FreePlay(string levelId, PreGameItemMeta[] items,
        Action starting = null, string themeProductId = null, string[] guardianInstanceIds = null)
    {
        if (!CheckRequirement()) return;
        bool isPaid = false;
        string currency = "free";
        int freeLimit = ProductsTable.Instance.GetFreeDailyLimit(levelId);
        int playCount = AccountPlaysTable.Instance.GetPlayCount(levelId, "FreePlay");
        if (freeLimit > 0)
        {
            if (Promotions.IsFSD(levelId))
            {
                currency = "fsd";
            }
        }
        if (starting != null)
            starting();
        TheGame.Load(levelId, isPaid, currency, items, themeProductId, guardianInstanceIds);
    }

    /// <summary>
    /// Owned levels load with isPaid true and currency free, with no balance check.
    /// </summary>
    public static void StartGame_PurchasedPlay(string levelId, PreGameItemMeta[] items,
        Action starting = null, string themeProductId = null, string[] guardianInstanceIds = null)
    {
        if (!CheckRequirement()) return;
        bool isPaid = true;
        string currency = "free";
        if (starting != null)
            starting();
        TheGame.Load(levelId, isPaid, currency, items, themeProductId, guardianInstanceIds);
    }
    /// <summary>
    /// Pass plays load like free ones: unpaid, currency free, and no balance check.
    /// </summary>
    public static void StartGame_PassPlay(string levelId, PreGameItemMeta[] items,
        Action starting = null, string themeProductId = null, string[] guardianInstanceIds = null)
    {
        if (!CheckRequirement()) return;
        bool isPaid = false;
        string currency = "free";
        if (starting != null)
            starting();
        TheGame.Load(levelId, isPaid, currency, items, themeProductId, guardianInstanceIds);
    }
    /// <summary>
    /// The three currency starters share one shape. Each runs the gate, then ValidatePlayable for
    /// its currency, then offers the shop on a shortfall, shows a client error for any other
    /// failure, or runs starting followed by TheGame.Load. Here a TP shortfall opens the IAP shop
    /// page.
    /// </summary>
    public static void StartGame_TP(bool isThapsterMode, string levelId, 
        PreGameItemMeta[] items, Action notPlay,
        Action starting = null, string themeProductId = null, string[] guardianInstanceIds = null)
    {
        if (!CheckRequirement()) return;
        string errormessage;
        bool notEnoughThap;
        int errorcode;
        if (!ValidatePlayable(isThapsterMode, levelId, "tp", out errormessage, out errorcode, out notEnoughThap))
        {
            if (notEnoughThap)
            {
                MsgBox.TwoOptions("TP", Locale.Strings.playRequestNotEnoughTP, Locale.Strings.playRequestNotEnoughTP_BuyButton,
                    "[BDBDBD]" + Locale.Strings.cancel,
                    () => { ShopDialogNewUI.Show(EasyShopType.IAP); },
                    notPlay, true);
                return;
            }
            else
            {
                DoClientPlayClientError(errorcode, errormessage, notPlay);
                return;
            }
        }
        if (starting != null)
            starting();
        TheGame.Load(levelId, true, "tp", items, themeProductId, guardianInstanceIds);
    }
    /// <summary>
    /// A TC shortfall opens the TP/TC shop page. The game loads with isPaid false, as the TC button
    /// in DoClientPlay does.
    /// </summary>
    public static void StartGame_TC(bool isThapsterMode, string levelId, 
        PreGameItemMeta[] items, Action notPlay,
        Action starting = null, string themeProductId = null, string[] guardianInstanceIds = null)
    {
        if (!CheckRequirement()) return;
        string errormessage;
        bool notEnoughThap;
        int errorcode;
        if (!ValidatePlayable(isThapsterMode, levelId, "tc", out errormessage, out errorcode, out notEnoughThap))
        {
            if (notEnoughThap)
            {
                MsgBox.TwoOptions("TC", Locale.Strings.playRequestNotEnoughTC, Locale.Strings.playRequestNotEnoughTC_BuyButton,
                    "[BDBDBD]" + Locale.Strings.cancel,
                    () => { ShopDialogNewUI.Show(EasyShopType.ThapPoint_ThapCoin); },
                    notPlay, true);
                return;
            }
            else
            {
                DoClientPlayClientError(errorcode, errormessage, notPlay);
                return;
            }
        }
        if (starting != null)
            starting();
        TheGame.Load(levelId, false, "tc", items, themeProductId, guardianInstanceIds);
    }

    /// <summary>
    /// A ticket shortfall opens the ticket shop page, and the load is paid with currency tmticket.
    /// </summary>
    public static void StartGame_Ticket(bool isThapsterMode, string levelId, 
        PreGameItemMeta[] items, Action notPlay,
        Action starting = null, string themeProductId = null, string[] guardianInstanceIds = null)
    {
        if (!CheckRequirement()) return;
        string errormessage;
        bool notEnoughThap;
        int errorcode;
        if (!ValidatePlayable(isThapsterMode, levelId, "tmticket", out errormessage, out errorcode, out notEnoughThap))
        {
            if (notEnoughThap)
            {
                MsgBox.TwoOptions("Ticket", Locale.Strings.playRequestNotEnoughTicket, Locale.Strings.playRequestNotEnoughTicket_BuyButton,
                    "[BDBDBD]" + Locale.Strings.cancel,
                    () => { ShopDialogNewUI.Show(EasyShopType.ThapPoint_TmTicket); },
                    notPlay, true);
                return;
            }
            else {
                DoClientPlayClientError(errorcode, errormessage, notPlay);
                return;
            }
        }
        if (starting != null)
            starting();
        TheGame.Load(levelId, true, "tmticket", items, themeProductId, guardianInstanceIds);
    }

    /// <summary>
    /// Returns true only when nothing else applies. It returns false when a Thapster player already
    /// holds enough tickets, or when the level is free, in the FSD promotion, payable with TC, or
    /// owned. It also returns false when the game is not in YouTube mode. ValidatePlayable turns a
    /// false result into code 209.
    /// </summary>
    public static bool IsTrialValid(bool isThapsterMode, string productId)
    {
        if (isThapsterMode)
        {
            if (AccountPortal.CurrentAccountTmTicket >= ProductsTable.Instance.GetThapsterModeTicket(productId))
            {
                return false;
            }
        }
        if (ProductsTable.Instance.IsFreeActive(productId))
        {
            return false;
        }
        if (Promotions.IsFSD(productId))
        {
            return false;
        }
        if (ProductsTable.Instance.IsAllowThapCoin(productId))
        {
            return false;
        }
        if (InventoryTable.Instance.HasProduct(productId))
        {
            return false;
        }
        if (!TheGame.IsYoutubeMode())
        {
            return false;
        }
        return true;
    }

    public static string PredictPlayMode(string productId)
    {
        return PredictPlayMode(false, productId);
    }
    /// <summary>
    /// The first match wins. Thapster mode looks only at ownership and free-forever status.
    /// Otherwise a pass (the all pass or one for the product's label) comes before ownership unless
    /// the pass limit is reached, followed by the free quota and the FSD promotion, and anything
    /// left is Arcade. For example, an owned level with an unused all pass is reported as Pass.
    /// </summary>
    public static string PredictPlayMode(bool isThapsterMode, string productId)
    {
        if (isThapsterMode)
        {
            if (InventoryTable.Instance.HasProduct(productId))
            {
                return "Purchased";
            }

            if (ProductsTable.Instance.IsFreeForever(productId))
            {
                return "Free";
            }

            return "Arcade";
        }

        // A null pass list skips the pass check.
        List<string> passes = AccountPortal.CurrentAccountPasses;
        if (passes != null)
        {
            if (passes.Contains("all") || AccountPortal.CurrentAccountPasses.Contains(ProductsTable.Instance.GetLabelId(productId)))
            {
                if (!AccountPlaysTable.Instance.ReachedPassLimit(productId))
                {
                    return "Pass";
                }
            }
        }

        if (InventoryTable.Instance.HasProduct(productId))
        {
            return "Purchased";
        }
        if (ProductsTable.Instance.IsFreeActive(productId) && !AccountPlaysTable.Instance.ReachedFreeLimit(productId))
        {
            return "Free";
        }
        if (Promotions.IsFSD(productId) && !Promotions.ReachedFSDLimit)
        {
            return "Free";
        }

        return "Arcade";
    }
    /// <summary>
    /// Returns false with a code and message for the first check that fails. notEnoughThap is set
    /// only for balance shortfalls (206, 208, 210), which callers turn into shop offers. Modes
    /// other than the arcade ones pass once the product checks succeed, whatever currency is given.
    /// </summary>
    static bool ValidatePlayable(bool isThapsterMode, string productId, string currency
        , out string errorMessage, out int errorCode, out bool notEnoughThap)
    {
        notEnoughThap = false;
        errorCode = 0;
        if (!ProductsTable.Instance.ProductExist(productId) || !ProductsTable.Instance.IsVisible(isThapsterMode, productId))
        {
            errorMessage = "Invalid product to play";
            errorCode = 202;
            return false;
        }
        if (!ProductsTable.Instance.IsReleased(isThapsterMode, productId))
        {
            errorMessage = "Product not released";
            errorCode = 203;
            return false;
        }

        // The product is known to exist at this point, so its ProductType attribute can be read;
        // any value other than Level fails with 204.
        DdbItem ItemProduct = ProductsTable.Instance.GetProduct(productId);
        string predictPlayMode = PredictPlayMode(isThapsterMode, productId);
        if (ItemProduct.GetAttribute("ProductType") != "Level")
        {
            errorMessage = "Invalid product to play";
            errorCode = 204;
            return false;
        }
        // Trial requests return here, before the play-mode checks.
        if (currency == "trial")
        {
            if (!IsTrialValid(isThapsterMode, productId))
            {
                errorMessage = "Invalid trial";
                errorCode = 209;
                return false;
            }
            errorMessage = null;
            return true;
        }
        // Balances are checked only in arcade modes and only for the currency named. A currency
        // other than these three, or tmticket with isThapsterMode false, gets no balance check.
        if (predictPlayMode == "Arcade" || predictPlayMode == "DcArcade")
        {
            if (isThapsterMode && currency == "tmticket")
            {
                int thapsterModeTicket = ProductsTable.Instance.GetThapsterModeTicket(productId);
                if (thapsterModeTicket <= 0)
                {
                    errorMessage = "Invalid product to play";
                    errorCode = 209;
                    return false;
                }
                // The temporary bias is added to the balance before comparing. For example, a cost
                // of 3 tickets with 2 held and a bias of 1 passes, since 3 > 3 is false.
                if (thapsterModeTicket > AccountPortal.CurrentAccountTmTicket + AccountPortal.CurrentAccountTmTicketTempBias)
                {
                    notEnoughThap = true;
                    errorMessage = "You don't have enough TM Ticket";
                    errorCode = 210;
                    return false;
                }
            }
            else if (currency == "tp")
            {
                int thapPoint = ProductsTable.Instance.GetDiscountedArcadeThapPoint(productId);
                // A zero or negative price means the level cannot be played with this currency,
                // which is a different failure from the player lacking funds.
                if (thapPoint <= 0)
                {
                    errorMessage = "Invalid product to play";
                    errorCode = 205;
                    return false;
                }
                if (thapPoint > AccountPortal.CurrentAccountThapPoint + AccountPortal.CurrentAccountThapPointTempBias)
                {
                    notEnoughThap = true;
                    errorMessage = "You don't have enough TP";
                    errorCode = 206;
                    return false;
                }
            }
            else if (currency == "tc")
            {
                int thapCoint = ProductsTable.Instance.GetArcadeThapCoin(productId);
                if (thapCoint <= 0)
                {
                    errorMessage = "Invalid product to play";
                    errorCode = 207;
                    return false;
                }
                if (thapCoint > AccountPortal.CurrentAccountThapCoin + AccountPortal.CurrentAccountThapCoinTempBias)
                {
                    notEnoughThap = true;
                    errorMessage = "You don't have enough TC";
                    errorCode = 208;
                    return false;
                }
            }

        }
        errorMessage = null;
        return true;
    }

    /// <summary>
    /// Sends the song's display title and TheGame.PlayType to the analytics tag manager.
    /// </summary>
    static void SendAnalyticEvent(bool isThapsterMode, string productId, string playCurrency)
    {
        string productTitle = ProductsTable.Instance.GetDisplayName(productId);
        string playType = TheGame.PlayType;
        MeldaniaAnalyticsTagManager.TrackEventSongSessionPlay(productTitle, playType);
    }

    /// <summary>
    /// Overload without theme or guardian ids.
    /// </summary>
    public static DatabaseHubTransaction Request(bool isThapsterMode, string productId,
        string currency, Action<PlayRequestResponse> callback)
    {
        return Request(isThapsterMode, productId, currency, null, null, callback);
    }


    /// <summary>
    /// Sends one play request to the server and reports through callback. Client-side failures and
    /// the trial case call back at once and return null. Otherwise a transaction is built, stored
    /// as currentTransaction, queued and returned, and callback runs once the reply has been
    /// checked.
    /// </summary>
    public static DatabaseHubTransaction Request(bool isThapsterMode, string productId,
        string currency, string themeProductId, string[] guardianInstanceIds, Action<PlayRequestResponse> callback)
    {
        string errormessage;
        bool notEnoughThap;
        int errorcode;
        bool validPlay = ValidatePlayable(isThapsterMode, productId, currency, out errormessage, out errorcode, out notEnoughThap);
        // The in-flight check comes after validation, so a request made while another is pending
        // fails with code 2001 and a null message.
        if (validPlay && IsTransactioning)
        {
            validPlay = false;
            errorcode = 2001;//already in another transaction
        }
        // A rejected request gets a response marked as a client error that carries the validation
        // code and message, and nothing is sent.
        if (!validPlay)
        {
            if (callback != null)
            {
                PlayRequestResponse invalid = new PlayRequestResponse();
                invalid.error = true;
                invalid.errorcode = errorcode;
                invalid.isclienterror = true;
                invalid.errorMessage = errormessage;
                callback(invalid);
            }
            return null;
        }
        // Trials need no server round trip. Analytics are sent and an ok response with the fixed
        // id trial is returned immediately.
        if (currency == "trial")
        {
            SendAnalyticEvent(isThapsterMode, productId, currency);
            PlayRequestResponse trial = new PlayRequestResponse();
            trial.ok = true;
            trial.playRequestId = "trial";
            if (callback != null)
                callback(trial);
            return null;
        }


        // The two exchange values carry the current balance and the price in the chosen currency.
        // For example, tp with 500 TP held and a discounted price of 120 gives 500 and 120. For
        // free, fsd and any other currency both stay 0.
        int exchageThapPoint = 0;
        int exchageThapCoin = 0;
        if (currency == "tp")
        {
            exchageThapPoint = AccountPortal.CurrentAccountThapPoint;
            exchageThapCoin = ProductsTable.Instance.GetDiscountedArcadeThapPoint(productId);
        }
        else
            if (currency == "tc")
            {
                exchageThapPoint = AccountPortal.CurrentAccountThapCoin ;
                exchageThapCoin = ProductsTable.Instance.GetArcadeThapCoin(productId);
            }
            else
                if (currency == "tmticket")
                {
                    exchageThapPoint = AccountPortal.CurrentAccountTmTicket;
                    exchageThapCoin = ProductsTable.Instance.GetThapsterModeTicket(productId);
                }

        // The predicted mode is sent as the expm parameter.
        string predictPlayMode = PredictPlayMode(isThapsterMode, productId);

        //Register
        string requestToken = Guid.NewGuid().ToString();

        string script = ServerScripts.Core_ProductPlayRequest;

        // Query parameters in order: account id, Facebook id, product, device type, the two
        // exchange values, predicted mode, difficulty, currency, token and device id. They are
        // sent to the second resolved endpoint with the core play request script.
        string url = string.Format("{0}/{1}"
            + "?aid={2}"
            + "&fid={3}"
            + "&pid={4}"
            + "&dty={5}"
            + "&exct={6}"
            + "&exat={7}"
            + "&expm={8}"
            + "&dif={9}"
            + "&ccy={10}"
            + "&token={11}"
            + "&did={12}"
            , ServerSettings.ResolvedServerEndPoint[1], script
            , AccountPortal.CurrentAccountID
            , AccountPortal.CurrentAccountConnectedFacebookID
            , productId
            , ApplicationHelper.DeviceType
            , exchageThapPoint.ToString()
            , exchageThapCoin.ToString()
            , predictPlayMode
            , TheGame.Difficulty
            , currency
            , requestToken
            , ApplicationHelper.DeviceUniqueID);
        // Theme, guardian ids and the Thapster flag are appended only when present;
        // StringList.Encode joins the guardian ids into one value.
        if (!string.IsNullOrEmpty(themeProductId))
        {
            url += "&themeid=" + themeProductId;
        }
        if (guardianInstanceIds != null && guardianInstanceIds.Length > 0)
        {
            url += "&gdinstids=" + StringList.Encode(guardianInstanceIds);
        }
        if (isThapsterMode)
        {
            url += "&istm=1";
        }

        DatabaseHubTransaction playRequestTransaction = new DatabaseHubTransaction(url, true);

        PlayRequestResponse response = new PlayRequestResponse();
        response.transaction = playRequestTransaction;
        response.requestToken = requestToken;
        response.script = script;
        // Runs when the reply arrives. It clears currentTransaction first, so a new request can
        // start even from inside callback. A parsed reply is accepted only if it names the same
        // product, has both ids, and has a play code equal to EncodeHelper.SimpleHash of the
        // request id; only then are analytics sent and balances updated. callback receives the
        // response in every case, and the transaction is disposed last.
        playRequestTransaction.callback = (t) =>
        {
            playRequestTransaction = null; currentTransaction = null;
            if (response.ParseTransaction(t))
            {
                // Any mismatch marks the response as not ok, but callback still receives it.
                if (response.productId != productId || string.IsNullOrEmpty(response.playRequestId) || string.IsNullOrEmpty(response.playCode))
                {
                    response.ok = false;
                }
                else
                {
                    string playCodeExpect = EncodeHelper.SimpleHash(response.playRequestId);

                    if (playCodeExpect != response.playCode)
                    {
                        response.ok = false;
                    }
                    else
                    {
                        SendAnalyticEvent(isThapsterMode, productId, currency);
                        Handle(response);
                    }
                }
            }
            if (callback != null)
            {
                callback(response);
            }
            t.Dispose();
        };

        // currentTransaction is set before the transaction is queued, so the in-flight guard holds
        // from this point on.
        currentTransaction = playRequestTransaction;
        DatabaseHubWorker.Enqueue(playRequestTransaction);
        return playRequestTransaction;
    }

    /// <summary>
    /// Records the accepted request id in the ten-entry history and skips ids already present; with
    /// ten ids stored, an eleventh drops the oldest first. Balances returned by the server
    /// overwrite the local ones, and null fields leave them unchanged.
    /// </summary>
    static void Handle(PlayRequestResponse response)
    {
        if (!usedRequestIds.Contains(response.playRequestId))
        {
            if (usedRequestIds.Count == 10)
            {
                usedRequestIds.Dequeue();
            }
            usedRequestIds.Enqueue(response.playRequestId);
        }
        if (response.currentThapPoint != null)
            AccountPortal.CurrentAccountThapPoint = (int)response.currentThapPoint;
        if (response.currentThapCoin != null)
            AccountPortal.CurrentAccountThapCoin = (int)response.currentThapCoin;
        if (response.currentTmTicket != null)
            AccountPortal.CurrentAccountTmTicket = (int)response.currentTmTicket;
    }

}
