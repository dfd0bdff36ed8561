/*
 * Shows the detail panel for whichever skin entry is selected in a toggle group. It copies the
 * name, rarity frame, ownership, fragments, abilities and favorite state from that entry's
 * ProductSkinControl and downloads a screenshot. Start subscribes ToggleChangedNoti, which clears
 * the panel and calls UpdateSkinInfo on each selection change; Update clears it again while
 * nothing is selected. The screenshot comes from one static LevelDownloadTransaction shared by all
 * instances, so each new request and OnDestroy abort and dispose the previous one. A failed
 * download is retried once, two seconds later, from Update.
 */
using UnityEngine;
using System;

public class SkinInfoControl : MonoBehaviour
{
    public NGUIToggleGroup toggleChangedNoti;
    public UILabel skinName;
    public UILabel ownedLabel;
    public UILabel skinDescription;

    public GameObject buyButton;

    public GameObject favoriteButton;

    public GameObject giftButton;
    public UITexture skinIcon;
    public UISprite skinIconFrame;
    public UITexture screenShot;
    private Texture defaultScreenShot;
    private UITexture productIcon;
    /// <summary>
    /// Static, so any instance that starts a download cancels the transaction another instance
    /// started.
    /// </summary>
    private static LevelDownloadTransaction download;
    public GameObject screenShotLoadingIcon;
    public Transform infoFrame;
    
    public GameObject lodingIcon;
    public UITable abilityTable;
    public Transform abilityRoot;
    public GameObject abilityItem;
    public UILabel abilityTitle;

    public string currentSkinId;
    public GameObject skinLocked;
    public UILabel lvLabel;
    public GameObject fragmentRoot;
    public UISprite fragmentIcon;
    public UILabel fragmentAmount;

    /// <summary>
    /// downloadErrorCount counts failures for the current skin. retryDownload and retryDelay
    /// schedule the next attempt. downloading blocks retries while a request is in flight.
    /// ResetDownloadVariable restores all of them.
    /// </summary>
    private int downloadErrorCount = 0;
    private bool downloadSuccess = false;
    private bool retryDownload = false;
    private float retryDelay = 2.0f;
    private bool downloading = false;
    private string skinId;

    private void Start()
    {
        // Cached before ClearUI so the placeholder can be restored whenever there is no
        // screenshot.
        defaultScreenShot = screenShot.mainTexture;
        ClearUI();
        toggleChangedNoti.toggleChangedNoti += ToggleChangedNoti;
        abilityItem.SetActive(false);
    }

    private void OnDestroy()
    {
        toggleChangedNoti.toggleChangedNoti -= ToggleChangedNoti;

        // Abort and dispose each get their own check, then the static field is cleared so no later
        // code reuses the old transaction.
        if (download != null && !download.IsAborted)
        {
            download.Abort();
        }

        if (download != null && !download.IsDisposed)
        {
            download.Dispose();
        }

        download = null;
    }

    private void Update()
    {
        // The product icon is copied once its texture arrives, which may be frames after
        // selection. With no selection at all, the panel is cleared every frame.
        if (productIcon != null && productIcon.mainTexture != null && skinIcon.mainTexture != productIcon.mainTexture)
        {
            skinIcon.mainTexture = productIcon.mainTexture;
            skinIcon.enabled = true;
            lodingIcon.SetActive(false);
        }
        else if (toggleChangedNoti.GetSelectingGameObjectToggle() == null)
        {
            ClearUI();
        }
        if (skinIcon.mainTexture == null)
        {
            skinIcon.enabled = false;
            lodingIcon.SetActive(true);
        }
        if (retryDownload && !downloading)
        {
            retryDelay -= Time.deltaTime;
            if (retryDelay <= 0f)
            {
                // DownLoadScreenShot resets the error count, so the count is saved and restored
                // here; without this, the retry limit in the callback could never be reached.
                int errorCount = downloadErrorCount;
                DownLoadScreenShot();
                downloadErrorCount = errorCount;
            }
        }
    }

    private void ClearUI()
    {
        productIcon = null;
        screenShot.mainTexture = defaultScreenShot;
        currentSkinId = null;
        skinName.text = string.Empty;
        skinDescription.text = string.Empty;
        skinIcon.mainTexture = null;
        ownedLabel.enabled = false;
        skinIcon.enabled = false;
        lodingIcon.SetActive(false);
        buyButton.SetActive(false);
        favoriteButton.SetActive(false);
        giftButton.SetActive(false);
        screenShot.enabled = false;
        abilityTitle.gameObject.SetActive(false);
        // Rarity 1's color serves as the neutral frame color while nothing is shown.
        SetFrameColor(1);
        // GetComponentInChildren<Transform> returns abilityRoot's own Transform, and iterating it
        // visits the direct children. Each child except the template is destroyed and also
        // deactivated, because Destroy only takes effect at the end of the frame.
        foreach (Transform child in abilityRoot.gameObject.GetComponentInChildren<Transform>())
        {
            if (child.gameObject != abilityItem) 
            {
                Destroy(child.gameObject);
                child.gameObject.SetActive(false);
            }     
        }
    }

    public void UpdateSkinInfo()
    {

        // The selected GameObject is read before the id check, so a selection must exist;
        // ToggleChangedNoti checks this before calling.
        var aProductSkinControl = this.toggleChangedNoti.GetSelectingGameObjectToggle().GetComponent<ProductSkinControl>();
        skinId = toggleChangedNoti.GetSelectingToggleId();
        currentSkinId = skinId;
        if (string.IsNullOrEmpty(skinId))
        {
            return;
        }

        DownLoadScreenShot();

        skinName.text = aProductSkinControl.skinName.text;
        // Label widths follow the frame's x scale. For example, a scale of 800 gives 558 for the
        // name and 635 for the description.
        skinName.lineWidth = (int)infoFrame.localScale.x - 242;
        SetFrameColor(aProductSkinControl.rare);
        productIcon = aProductSkinControl.skinProductIcon.Icon;
        ownedLabel.enabled = aProductSkinControl.isOwned;
        var isPurchasable = aProductSkinControl.isPurchasable && !aProductSkinControl.isOwned;

        // Unlike the list entry, fragments show for any unowned skin, whether purchasable or not;
        // the sprite choice and count format match ProductSkinControl.
        if (!aProductSkinControl.isOwned)
        {
            var theme = Theme.Get(currentSkinId);
            if (theme.IsFragmentExchangable)
            {
                fragmentRoot.SetActive(true);
                switch (theme.Rarity){
                case 1:
                    fragmentIcon.spriteName = "iconFragment_common";
                    break;
                case 2:
                    fragmentIcon.spriteName = "iconFragment_uncommon";
                    break;
                case 3:
                    fragmentIcon.spriteName = "iconFragment_rare";
                    break;
                case 4:
                    fragmentIcon.spriteName = "iconFragment_legendary";
                    break;
                }
                fragmentAmount.text = "[00EAFF]"+theme.Fragment.AmountOwn.ToString()+"[FFFFFF]/"+theme.Fragment.AmountRequiredToExchange.ToString();
            }
            else
            {
                fragmentRoot.SetActive(false);
            }

        }
        else
        {
            fragmentRoot.SetActive(false);
        }
        buyButton.SetActive(isPurchasable);

        // The favorite button is active whenever the skin is not purchasable, but its toggle is
        // synced only when the entry allows favorites. CheckLVRequire may hide the button again.
        var isShowFavorite = aProductSkinControl.isShowFavoriteToggle && !isPurchasable;
        favoriteButton.SetActive(!isPurchasable);
        if (isShowFavorite)
        {
            favoriteButton.GetComponentInChildren<NGUIToggle>().SetToggle(aProductSkinControl.isSetFavorite);
        }
        
        if ( ! string.IsNullOrEmpty( aProductSkinControl.description ))
        {
            skinDescription.text = aProductSkinControl.description;
            skinDescription.lineWidth = (int)infoFrame.localScale.x - 165;
        }
        else
        {
            skinDescription.text = string.Empty;
        }

        


        foreach (Transform child in abilityRoot.gameObject.GetComponentInChildren<Transform>())
        {
            if (child.gameObject != abilityItem) 
            {
                Destroy(child.gameObject);
                child.gameObject.SetActive(false);
            }     
        }

        abilityTitle.gameObject.SetActive(false);

        // One row is made per ability with no trigger count or a positive one; a null count shows
        // as an empty amount. Rows are parented without keeping world position so they follow the
        // table layout, and the title appears only when at least one row exists.
        var abilitys = ProductsTable.Instance.GetSkinAbilities(skinId);
        foreach (var p in abilitys)
        {
            if (p.triggers == null || p.triggers > 0)
            {
                GameObject i = GameObject.Instantiate(abilityItem);
                i.SetActive(true);
                var con = i.GetComponent<ProductSkinAbilityControl>();
                con.amount.text = p.triggers + string.Empty;
                i.transform.SetParent(abilityRoot, false);
                var spritename = CurrencyHelper.GetSpriteName(p.itemType, null, true, null, null);
                con.icon.spriteName = spritename;

                abilityTitle.gameObject.SetActive(true);
            }
        }

        abilityTable.Reposition();

        CheckLVRequire(skinId, aProductSkinControl.isSetFavorite);
    }

    /// <summary>
    /// Same lock rule as the list entry, but the favorite flag is passed in from the entry's cached
    /// isSetFavorite instead of being asked from the manager.
    /// </summary>
    void CheckLVRequire(string skinId, bool isSetFavorit)
    {
        int reqLV = ProductsTable.Instance.GetMinimumLevelRequired(skinId);
        if (reqLV > AccountPortal.CurrentAccountLevel && !isSetFavorit) //skin level lock
        {
            lvLabel.text = "LV." + reqLV;
            skinLocked.SetActive(true);
            favoriteButton.gameObject.SetActive(false);
        }
        else
        {
            skinLocked.SetActive(false);
        }
    }

    void SetFrameColor(int rareType)
    {
        Color defaultColor;
        defaultColor = new Color();
        ColorUtility.TryParseHtmlString(ThemeShopManager.GetRareColorCode(rareType, true), out defaultColor);
        skinIconFrame.color = defaultColor;
    }

    public void OnClickFavorite()
    {
        // Passes the click to the selected entry, then mirrors that entry's isSetFavorite field on
        // the panel's toggle.
        var selectPSC = this.toggleChangedNoti.GetSelectingGameObjectToggle().GetComponent<ProductSkinControl>();
        selectPSC.OnClickFavorite();
        favoriteButton.GetComponentInChildren<NGUIToggle>().SetToggle(selectPSC.isSetFavorite);
    }

    public void CallLockTheme()
    {
        var selectPSC = this.toggleChangedNoti.GetSelectingGameObjectToggle().GetComponent<ProductSkinControl>();
        selectPSC.CallLockTheme();
    }
    
    /// <summary>
    /// Unlike UpdateSkinInfo, this shows the favorite button only when the entry allows favorites
    /// and the skin is not purchasable.
    /// </summary>
    public void UpdateFavoriteToggle()
    {
        var selectPSC = this.toggleChangedNoti.GetSelectingGameObjectToggle().GetComponent<ProductSkinControl>();

        var isPurchasable = selectPSC.isPurchasable && !selectPSC.isOwned;
        
        var isShowFavorite = selectPSC.isShowFavoriteToggle && !isPurchasable;
        favoriteButton.SetActive(isShowFavorite);
        if (isShowFavorite)
        {
            favoriteButton.GetComponentInChildren<NGUIToggle>().SetToggle(selectPSC.isSetFavorite);
        }
        
        CheckLVRequire(toggleChangedNoti.GetSelectingToggleId(), selectPSC.isSetFavorite);
    }

    /// <summary>
    /// A null texture restores the placeholder and hides the screenshot widget.
    /// </summary>
    private void SetScreenShot(Texture2D texture)
    {
        

        if (texture != null)
        {
            screenShot.mainTexture = texture;
            screenShot.enabled = true;
        }
        else
        {
            screenShot.mainTexture = defaultScreenShot;
            screenShot.enabled = false;
        }
    }

    private void ResetDownloadVariable()
    {
        downloadErrorCount = 0;
        downloadSuccess = false;
        retryDownload = false;
        retryDelay = 2.0f;
        downloading = false;
    }

    /// <summary>
    /// Shows the spinner, tears down any earlier transaction and resets the retry state before
    /// starting a new download for skinId. An empty id stops right after the teardown.
    /// </summary>
    private void DownLoadScreenShot()
    {
        screenShotLoadingIcon.SetActive(true);

        if (download != null && !download.IsAborted)
        {
            download.Abort();
        }

        if (download != null && !download.IsDisposed)
        {
            download.Dispose();
        }

        download = null;
        ResetDownloadVariable();

        if (string.IsNullOrEmpty(skinId))
        {
            return;
        }

        downloading = true;

        download = LevelDownloader.Download(skinId
            , delegate(LevelDownloadTransaction t)
            {
                downloading = false;
                downloadSuccess = false;

                // The static field is checked again because OnDestroy may have cleared it before
                // this callback runs.
                if (t.IsSuccess)
                {
                    if (download != null) { download.FinalizeDownload(); }
                    if (download != null) { SetScreenShot(download.GetDownloadedGraphic("skinscreenshot")); }
                    screenShotLoadingIcon.SetActive(false);
                    downloadSuccess = true;
                }
                else
                {
                    // The first failure schedules one retry after 2 seconds through Update. The
                    // second resets the count and stops retrying, and the spinner stays visible.
                    downloadErrorCount++;

                    if (downloadErrorCount < 2)
                    {
                        retryDownload = true;
                        retryDelay = 2.0f;

                    }
                    else
                    {
                        downloadErrorCount = 0;
                        var msg = Locale.Strings.serverUnreachable;
                        msg = msg + "\n" + ClientSettings.SupportMessage;
                    }

                }
            }
            , new string[0]);
    }

    /// <summary>
    /// Acts only when a toggle is selected; clearing on deselection is left to Update.
    /// </summary>
    public void ToggleChangedNoti(object sender, System.EventArgs e)
    {
        if (this.toggleChangedNoti.GetSelectingGameObjectToggle() != null)
        {
            ClearUI();
            UpdateSkinInfo();
        }
    }
}
