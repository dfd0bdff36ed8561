/*
 * Runs one song tile in a featured row. SetProductId loads the thumbnail and name and sets the
 * gate flags for the level lock, Facebook connect, like, review and retargeting. Click checks
 * these gates in a fixed order and then either shows a prompt, opens the song info scene for
 * coming-soon songs, or sets TheGame.LevelId and opens the pre-game dialog, whose close runs the
 * row's pregameCloseAction. isShowPopup ignores clicks while a prompt started here is open, and
 * each prompt's callbacks clear it. OnPress passes the press state to the row and halves the songs
 * camera's vertical drag scale while pressed.
 */
using UnityEngine;

public class SongSelectFeaturedRowItem : MonoBehaviour {

    public YoutubeThumbnail youtubeThumbnail;
    public UILabel name;
    public UIDragPanelContents dragContent;
    public SongSelectFeaturedRow featuredRow;

    /// <summary>
    /// True only when either validity check passes and the product has a sequence file for the
    /// current mode and difficulty; set in RefreshUI.
    /// </summary>
    private bool playable = false;

    private float diffAllow = 5f;
    private float sumX;
    private float sumY;
    private UIDraggableCamera songsDragCamera;

    public GameObject lockIcon;
    public UILabel lockLV;
    public GameObject vipLabel;
    private bool isSongLockedByLevel;
    private int minimumLevel;
    
    private string youtubeId;

    private bool requireLike = false;
    private bool requireConnect = false;
    private bool requireReview = false;
    private bool requireRetargeting = false;
    private string retargetingAppId;
    private string retargetingAppName;
    private string requireLikeId;

    /// <summary>
    /// Set while a prompt is open, so Click returns early until a callback clears it.
    /// </summary>
    private bool isShowPopup = false;

    private void Awake() {
        // The scene needs an object named "SongsDragCamera".
        songsDragCamera = GameObject.Find("SongsDragCamera").GetComponent<UIDraggableCamera>();
        dragContent.enabled = true;
    }

    /// <summary>
    /// When AddItems creates the tile, SetProductId runs right after it is instantiated, so
    /// productId is set by the time Start runs. The VIP label is only ever turned on here.
    /// </summary>
    private void Start() {
        if(vipLabel != null) {
            bool isVIP = ProductsTable.Instance.IsVIP(productId);
            if(isVIP) {
                vipLabel.SetActive(true);
            }
        }
    }

    public string productId { get; private set; }
    public bool IsPlayable {
        get { return playable; }
    }

    public void RefreshUI() {
        // The two checks differ only in their boolean argument; either one is enough to make the
        // tile playable.
        bool idValid = ProductsTable.Instance.IsValidToPlay(false, productId);
        bool kidsValid = ProductsTable.Instance.IsValidToPlay(true, productId);

        playable = false;
        if(idValid || kidsValid) {
            if(ProductsTable.Instance.HasAttribute(productId, GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty))) {
                playable = true;
            }
        }

        // The lock is only checked when the prefab has a lock icon; otherwise isSongLockedByLevel
        // stays false. A minimum level of 5 shows "Lv.5".
        if(lockIcon != null) {
            isSongLockedByLevel = ProductLocker.IsLockedSong(productId);
            if(isSongLockedByLevel) {
                minimumLevel = ProductLocker.GetMinimumLevel(productId);
                lockLV.text = "Lv." + minimumLevel;
            }
            lockIcon.SetActive(isSongLockedByLevel);
        }
    }

    public void SetProductId(string productId) {
        this.productId = productId;
        this.RefreshUI();

        // A background YouTube id is preferred. Without one, the product's own thumbnail is
        // loaded, with type "icon" for products of type "Level" and an empty type otherwise.
        youtubeId = ProductsTable.Instance.GetBackgroundYouTubeVideoId(productId);
        if(string.IsNullOrEmpty(youtubeId)) {
            string type = string.Empty;
            if(ProductsTable.Instance.GetProductType(productId) == "Level") {
                type = "icon";
            }
            youtubeThumbnail.Load(productId, type);
        } else {
            youtubeThumbnail.Load(youtubeId);
        }

        name.text = ProductsTable.Instance.GetDisplayName(productId);

        #region Set Facebook and Review Locker
        // These gates are computed only here, not in RefreshUI. Connect applies only while not
        // connected, and review applies only until a review has been tried.
        requireConnect = !FacebookConnect2.IsConnected && FacebookRequirement.IsRequireFacebook(productId);
        requireReview = ProductsTable.Instance.IsRequireReview(productId) && FacebookRequirement.HasTryReview == false;
        requireRetargeting = ProductsTable.Instance.GetRequireTargeting(productId, out retargetingAppId, out retargetingAppName);
        FacebookRequirement.CheckRequireLike(productId, out requireLike, out requireLikeId);
        #endregion
    }

    /// <summary>
    /// Gates run in this order: an open popup, the level lock, coming soon (either check),
    /// retargeting, an unplayable tile, the connect, like or review prompts, and finally the
    /// pre-game dialog. So a coming-soon song opens its info even when it is not playable.
    /// </summary>
    private void Click() {
        if(isShowPopup) {
            return;
        }

        if(isSongLockedByLevel) {
            MeldaniaAnalyticsTagManager.TrackEventSongSelectionScreen("view locked song", productId);
            ProductLocker.ShowDialog(productId);
            return;
        }

        if(ProductsTable.Instance.IsComingSoon(true, productId) || ProductsTable.Instance.IsComingSoon(false, productId)) {
            InfoCall();
            return;
        }

        if(requireRetargeting) {
            AskRetargeting();
            return;
        }

        if(playable == false) {
            return;
        }

        if(CheckActionRequirement()) {
            return;
        }

        if(string.IsNullOrEmpty(productId) == false) {
            if(isSongLockedByLevel) {
                ProductLocker.ShowDialog(productId);
                return;
            }

            // Set before the dialog opens, so the selected level is already recorded.
            TheGame.LevelId = productId;

            MeldaniaAnalyticsTagManager.TrackEventSongSelectionScreen("view song", productId);
            PreGameDialog.Show(productId, false, () => {
                if(featuredRow.pregameCloseAction != null) {
                    featuredRow.pregameCloseAction();
                }
            });
        }
    }

    /// <summary>
    /// Still honors the action gates. It then fades for 2 seconds and loads the song info scene,
    /// setting its back target to the current scene.
    /// </summary>
    public void InfoCall() {
        if(CheckActionRequirement()) {
            return;
        }

        ScreenFader.FadeIn(2f, () => {
            SongInfoScreen.productId = productId;

            SongInfoScreen.overrideBackScreen = Application.loadedLevelName;

            TheGame.LevelId = productId;


            UnityEngine.SceneManagement.SceneManager.LoadScene(typeof(SongInfoScreen).Name);
        });
    }

    /// <summary>
    /// Starts the first prompt that applies, in the order lock, connect, like, review, and returns
    /// true; false means no gate applies.
    /// </summary>
    private bool CheckActionRequirement() {
        if(isSongLockedByLevel) {
            ProductLocker.ShowDialog(productId);
            return true;
        }

        if(requireConnect) {
            AskConnect();
            return true;
        }

        if(requireLike) {
            AskLike(requireLikeId);
            return true;
        }

        if(requireReview) {
            AskReview();
            return true;
        }
        return false;
    }
    /// <summary>
    /// For the shared fan page id it uses a fixed title and message. Otherwise it puts the
    /// product's page name in place of "XXXXX". In both cases "YYYYY" becomes the comment text in
    /// parentheses. On OK it marks the like as tried and counts under "Facebook_" plus the id, then
    /// opens the page; requireLike and isShowPopup are cleared only after the page call returns.
    /// </summary>
    private void AskLike(string openGraphId) {

        string like = string.Empty;
        like = "(" + Locale.Strings.visiFacebookFanPage_commentAndroid + ")";
        string fanpageurl = Locale.Strings.askLike_like;
        string content = Locale.Strings.songSelectRequireLike1;
        content = content.Replace("YYYYY", like);
        string facebookPageName = string.Empty;

        if(openGraphId == Social.FanpageOpenGraphId) {
            fanpageurl = Locale.Strings.askLike_Thapster;
            facebookPageName = "Thapster";
        } else {
            facebookPageName = FacebookRequirement.CustomRequireLikeFacebookName(productId);
            content = Locale.Strings.songSelectRequireLike2;
            content = content.Replace("XXXXX", facebookPageName);
            content = content.Replace("YYYYY", like);
        }

        isShowPopup = true;
        MeldaniaAnalyticsTagManager.TrackEventRequireLike("Show", facebookPageName);
        MsgBox.OKCancel(fanpageurl, content, () => {
            MeldaniaAnalyticsTagManager.TrackEventRequireLike("Okay", facebookPageName);
            FacebookRequirement.SetHasTryLikePage(requireLikeId, true);

            ActivityView.Show("Loading...");
            GenericCounter.Count("Facebook_" + requireLikeId, (r) => {
                ActivityView.Hide();

                ExternalApp.OpenFanpage(openGraphId, () => {
                    requireLike = false;
                    isShowPopup = false;
                });
            });


        }, () => {
            MeldaniaAnalyticsTagManager.TrackEventRequireLike("Cancel", facebookPageName);
            isShowPopup = false;
        }, false);

    }
    /// <summary>
    /// On OK the flag is cleared right away while the fade to the profile scene runs, and the
    /// profile scene's back target is set to this scene.
    /// </summary>
    private void AskConnect() {
        isShowPopup = true;
        MsgBox.OKCancel(Locale.Strings.Facebook, Locale.Strings.songSelectRequireFacebook, () => {
            ScreenFader.FadeIn(2f, () => {
                ProfileScreen.overrideBackScreen = Application.loadedLevelName;
                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(typeof(ProfileScreen).Name);
            });
            isShowPopup = false;
        }, () => {
            isShowPopup = false;
        }, false);
    }

    /// <summary>
    /// OK marks the review as tried globally and clears this tile's gate. Other tiles keep their
    /// own requireReview until SetProductId runs on them again.
    /// </summary>
    private void AskReview() {
        isShowPopup = true;
        MeldaniaAnalyticsTagManager.TrackEventRequireAppReview("Show");
        ExternalApp.OpenReview(() => {
            MeldaniaAnalyticsTagManager.TrackEventRequireAppReview("Okay");
            FacebookRequirement.HasTryReview = true;
            requireReview = false;
            isShowPopup = false;
        }, () => {
            MeldaniaAnalyticsTagManager.TrackEventRequireAppReview("Cancel");
            isShowPopup = false;
        });
    }

    /// <summary>
    /// The header is the display name, plus " - artist" when there is one, after an NGUI color tag;
    /// it is cut to 40 characters plus "...", and the 8-character tag counts toward that limit. The
    /// message falls back to fixed English when the locale text is empty; otherwise "XXXXXX"
    /// becomes the app name. OK opens the app's store page.
    /// </summary>
    private void AskRetargeting() {
        isShowPopup = true;
        string header = "[FFE87C]" + ProductsTable.Instance.GetDisplayName(productId);
        header += string.IsNullOrEmpty(ProductsTable.Instance.GetArtistName(productId)) ? string.Empty : " - " + ProductsTable.Instance.GetArtistName(productId);
        header = header.Length <= 40 ? header : header.Substring(0, 40) + "...";

        string text = string.IsNullOrEmpty(Locale.Strings.requireTargeting_message) ? "Download our new application now." : Locale.Strings.requireTargeting_message.Replace("XXXXXX", retargetingAppName);

        MsgBox.TwoOptions(header, text, Locale.Strings.requireTargeting_ok, Locale.Strings.cancel, () => {
            string url = "https://play.google.com/store/apps/details?id=" + retargetingAppId;
            Application.OpenURL(url);
            isShowPopup = false;
        }, () => {
            isShowPopup = false;
        }, false);
    }

    /// <summary>
    /// While pressed, vertical dragging of the songs camera is halved. On release the scale goes
    /// back to 1, the drag content is re-enabled and the sums reset. The row is told on every press
    /// and release.
    /// </summary>
    private void OnPress(bool isPress) {
        featuredRow.SetDragging(isPress);
        songsDragCamera.scale.y = .5f;
        if(isPress == false) {
            sumX = 0;
            sumY = 0;
            dragContent.enabled = true;
            songsDragCamera.scale.y = 1;
        }
    }
}
