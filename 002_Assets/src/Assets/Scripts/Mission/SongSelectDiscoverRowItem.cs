/*
 * Drives one card in a discover row. SetProductId stores the product and calls RefreshUI, which
 * works out whether the song can be played, draws its stars and applies any level lock.
 * SetProductId then loads the thumbnail and labels and reads the social, review and retargeting
 * requirements. Click sends the card through a chain of gates: level lock, coming soon (info
 * screen), retargeting, not playable, then the requirement prompts. Only a card that passes them
 * all opens the pre-game dialog. OnPress and OnDrag decide whether a drag scrolls the vertical
 * song list or the horizontal row. isShowPopup blocks clicks while a prompt is open.
 */
using UnityEngine;
using System.Linq;
using System;

public class SongSelectDiscoverRowItem : MonoBehaviour
{
    /// <summary>
    /// Total movement, in both axes, needed before a drag is classed as vertical or horizontal.
    /// </summary>
    private float diffAllow = 5f;

    public YoutubeThumbnail youtubeThumbnail;
    public UILabel name;
    public UILabel channel;
    public UIDragCamera drag;

    public UILabel lengthLabel;
    public UILabel bpmLabel;
    public UIGrid StarGrid;
    public GameObject StartPrefab;
    public GameObject lengthBackground;
    public GameObject StarLabel;
    public UIDragPanelContents dragContent;

    public SongSelectDiscoverRow discoverRow;
    UIDraggableCamera songsDragCamera;

    public GameObject lockIcon;
    public UILabel lockLV;
    public GameObject vipLabel;
    public string productId { get; private set; }
    private string youtubeId = null;
    private bool requireLike = false;
    private bool requireConnect = false;
    private bool requireReview = false;
    private bool requireRetargeting = false;
    private string retargetingAppId;
    private string retargetingAppName;    
    private string requireLikeId = null;
    private bool playable = false;
    public bool IsPlayable { get { return playable; } }
    private bool isSongLockedByLevel = false;
    private int minimumLevel = 0;
    /// <summary>
    /// The card starts with horizontal row dragging on and vertical list dragging off. The list
    /// camera is found by its object name.
    /// </summary>
    void Awake()
    {
        songsDragCamera = GameObject.Find("SongsDragCamera").GetComponent<UIDraggableCamera>();
        drag.draggableCamera = songsDragCamera;
        drag.enabled = false;
        dragContent.enabled = true;
    }

    void Start()
    {
        // The VIP label is only ever switched on here, never off.
        if (this.vipLabel != null)
        {
            bool isVip = ProductsTable.Instance.IsVIP(this.productId);
            if (isVip)
            {
                this.vipLabel.SetActive(true);
            }
        }
    }

    /// <summary>
    /// A song is playable only if it is valid as either a free or a gold song and also has a
    /// sequence for the current mode and difficulty.
    /// </summary>
    public void RefreshUI()
    {
        bool playableFreeSong = ProductsTable.Instance.IsValidToPlay(false, productId);
        bool playableGoldSong = ProductsTable.Instance.IsValidToPlay(true, productId);
        playable = false;
        if (playableFreeSong || playableGoldSong)
        {
            if (ProductsTable.Instance.HasAttribute(productId, GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty)))
            {
                playable = true;
            }
        }

        int stars = ProductsTable.Instance.GetStars(productId, TheGame.Lanes, TheGame.Difficulty);

        // Old stars are destroyed first so that repeated refreshes do not stack them.
        foreach (var child in StarGrid.GetComponentsInChildren<UISprite>())
        {
            Destroy(child.gameObject);
        }

        // Coming-soon songs hide the star label and get no stars.
        if (ProductsTable.Instance.IsComingSoon(true, this.productId) || ProductsTable.Instance.IsComingSoon(false, this.productId))
        {
            this.StarLabel.SetActive(false);
        }
        else
        {
            for (int i = 0; i < stars; i++)
            {
                var go = (GameObject)Instantiate(this.StartPrefab);
                go.transform.parent = this.StarGrid.transform;
                // Stars sit 18 units apart at scale 17, so the third star is at x = 36.
                go.transform.localPosition = new Vector3(18 * i, 0, -5);
                go.transform.localScale = new Vector3(17, 17, 1);;
            }
        }

        // The level lock is only checked when a lock icon is assigned; otherwise the card stays
        // unlocked. A locked card shows the required level in place of the song length.
        if ( this.lockIcon != null )
        {
            this.isSongLockedByLevel = ProductLocker.IsLockedSong(productId, Lane.None, Difficulty.None);
            if (this.isSongLockedByLevel)
            {

                this.minimumLevel = ProductLocker.GetMinimumLevel(productId);
                this.lockLV.text = "Lv." + this.minimumLevel;
            }
            

            this.lockIcon.SetActive(this.isSongLockedByLevel);

            this.lengthLabel.gameObject.SetActive(!this.isSongLockedByLevel);
            this.lengthBackground.SetActive(!this.isSongLockedByLevel);
        }
    }

    /// <summary>
    /// RefreshUI runs first, so the playable state and lock state are set before the thumbnail and
    /// the requirement flags are read.
    /// </summary>
    public void SetProductId(string productId)
    {
        this.productId = productId;
        RefreshUI();


        youtubeId = ProductsTable.Instance.GetBackgroundYouTubeVideoId(productId);
        
        
        // Without a background video id, the thumbnail is loaded by product id, with the suffix
        // "icon" for products of type "Level", and is scaled to 101.5.
        if (string.IsNullOrEmpty(youtubeId))
        {
            string suffix = string.Empty;
            if (ProductsTable.Instance.GetProductType(productId) == "Level")
            {
                suffix = "icon";
            }

            youtubeThumbnail.Load(productId, suffix);
            youtubeThumbnail.thumbnailTexture.transform.localScale = new Vector3(101.5f, 101.5f);
        }
        else
        {
            youtubeThumbnail.Load(youtubeId);
        }


        this.name.text = ProductsTable.Instance.GetDisplayName(productId);
        this.channel.text = ProductsTable.Instance.GetArtistName(productId);
        // The requirement flags are read once here. The review flag is skipped once a review has
        // been attempted anywhere, because HasTryReview is static.
        this.requireConnect = (!FacebookConnect2.IsConnected && FacebookRequirement.IsRequireFacebook(productId));
        this.requireReview = ProductsTable.Instance.IsRequireReview(productId) && !FacebookRequirement.HasTryReview;
        this.requireRetargeting = ProductsTable.Instance.GetRequireTargeting ( productId, out retargetingAppId, out retargetingAppName );
        FacebookRequirement.CheckRequireLike(productId, out requireLike, out requireLikeId);

        string length = ProductsTable.Instance.GetLength(productId);
        if (!string.IsNullOrEmpty(length))
        {
            this.lengthLabel.text = length;
        }
        else
        {
            this.lengthLabel.text = string.Empty;
            lengthBackground.SetActive(false);
        }


        string bpm = ProductsTable.Instance.GetBPM(productId);
        if (!string.IsNullOrEmpty(bpm))
        {
            // NGUI colour codes: the text "BPM" is drawn white and the value yellow.
            this.bpmLabel.text = "[FFFFFF]BPM[F5E976]" + bpm;
        }
        else
        {
            this.bpmLabel.text = string.Empty;
        }
    }
    
    bool isShowPopup = false;
    /// <summary>
    /// While a prompt is open, clicks are ignored. A coming-soon song goes to the info screen even
    /// when it is not playable.
    /// </summary>
    void Click()
    {
        if (isShowPopup) return;

        if (isSongLockedByLevel)
        {
            MeldaniaAnalyticsTagManager.TrackEventSongSelectionScreen("view locked song", this.productId);
            ProductLocker.ShowDialog(this.productId, TheGame.Lane, TheGame.Difficulty);
            return;
        }

        if (ProductsTable.Instance.IsComingSoon(true, this.productId) || ProductsTable.Instance.IsComingSoon(false, this.productId))
        {
            InfoCall();
            return;
        }

        if (this.requireRetargeting)
        {
            AskRetargeting();
            return;
        }

        if (!this.playable)
        {
            return;
        }

        if (CheckActionRequirement())
        {
            return;
        }        
       
        if (!string.IsNullOrEmpty(productId))
        {
            if (this.isSongLockedByLevel)
            {
                ProductLocker.ShowDialog(productId, TheGame.Lane, TheGame.Difficulty);
                return;
            }
               
            TheGame.LevelId = productId;

            MeldaniaAnalyticsTagManager.TrackEventSongSelectionScreen("view song", this.productId);
            // When the dialog closes, it calls the row's pregameCloseAction if one is set.
            PreGameDialog.Show(productId, false, () => {
                if (this.discoverRow.pregameCloseAction != null)
                {
                    this.discoverRow.pregameCloseAction();
                }
            });
        }
    }

    /// <summary>
    /// After a 2 s fade, sets the static fields of the info screen, including the current scene as
    /// the back target, and then loads the info screen scene. Pending requirements still stop it.
    /// </summary>
    public void InfoCall()
    {
        if (CheckActionRequirement())
             return;
        
        ScreenFader.FadeIn(2f, delegate
                {
                    SongInfoScreen.productId = productId;
                    SongInfoScreen.overrideBackScreen = Application.loadedLevelName;
                    TheGame.LevelId = productId;
                    UnityEngine.SceneManagement.SceneManager.LoadScene(typeof(SongInfoScreen).Name);
                    
                });
    }
    
    /// <summary>
    /// The first requirement that applies, in the order level lock, Facebook connect, like, review,
    /// opens its prompt and returns true. When none applies, the caller goes on.
    /// </summary>
    private bool CheckActionRequirement()
    {
        
        if (this.isSongLockedByLevel)
        {
            ProductLocker.ShowDialog(productId, TheGame.Lane, TheGame.Difficulty);
            return true;
        }
        if (this.requireConnect)
        {
            AskConnect();
            return true;
        }
        if (this.requireLike)
        {
            AskLike(this.requireLikeId);
            return true;
        }
        if (this.requireReview)
        {
            AskReview();
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// The message templates contain the placeholders YYYYY (comment text) and XXXXX (page name).
    /// The main fan page uses the first template; any other page uses the custom page name with the
    /// second template.
    /// </summary>
    void AskLike(string openGraphId)
    {
        string commentText = string.Empty;
        commentText = "(" + Locale.Strings.visiFacebookFanPage_commentAndroid + ")";

        string title = Locale.Strings.askLike_like;
        string mes = Locale.Strings.songSelectRequireLike1;
        mes = mes.Replace("YYYYY", commentText);

        string facebookPageName = string.Empty;
        if (openGraphId == Social.FanpageOpenGraphId)
        {
            title = Locale.Strings.askLike_Thapster;
            facebookPageName = "Thapster";
        }
        else
        {
            facebookPageName = FacebookRequirement.CustomRequireLikeFacebookName(this.productId);
            mes = Locale.Strings.songSelectRequireLike2;
            mes = mes.Replace("XXXXX", facebookPageName);
            mes = mes.Replace("YYYYY", commentText);
            
        }

        isShowPopup = true;
        MeldaniaAnalyticsTagManager.TrackEventRequireLike("Show", facebookPageName);
        MsgBox.OKCancel(title, mes, delegate
        {
            MeldaniaAnalyticsTagManager.TrackEventRequireLike("Okay", facebookPageName);
            // The like attempt is recorded and counted before the page opens. requireLike and
            // isShowPopup are cleared only in the page-open callback, so clicks stay blocked until
            // that callback runs.
            FacebookRequirement.SetHasTryLikePage(this.requireLikeId, true);
            ActivityView.Show("Loading...");
                     
            GenericCounter.Count("Facebook_" + this.requireLikeId, delegate(ResponseBase r)
            {
                ActivityView.Hide();

                ExternalApp.OpenFanpage(openGraphId, delegate
                {
                    requireLike = false;
                    isShowPopup = false;
                });

            });

        }, delegate
        {
            MeldaniaAnalyticsTagManager.TrackEventRequireLike("Cancel", facebookPageName);
            isShowPopup = false;
        });
    }

    /// <summary>
    /// On OK, the profile scene is loaded after a 2 s fade with this scene as its back target.
    /// isShowPopup is cleared straight away, without waiting for the fade.
    /// </summary>
    void AskConnect()
    {
        isShowPopup = true;
        MsgBox.OKCancel(Locale.Strings.Facebook, Locale.Strings.songSelectRequireFacebook, delegate
        {
            ScreenFader.FadeIn(2f, delegate
            {
                ProfileScreen.overrideBackScreen = Application.loadedLevelName;
                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(typeof(ProfileScreen).Name);
                
            });
            isShowPopup = false;
        }, delegate
        {
            isShowPopup = false;
        });
    }

    /// <summary>
    /// Success sets the static HasTryReview flag, so cards set up later skip the review. It also
    /// clears this card's flag.
    /// </summary>
    void AskReview()
    {
        isShowPopup = true;
        MeldaniaAnalyticsTagManager.TrackEventRequireAppReview("Show");
        ExternalApp.OpenReview(
            delegate
            {
                MeldaniaAnalyticsTagManager.TrackEventRequireAppReview("Okay");
                FacebookRequirement.HasTryReview = true;
                requireReview = false;
                isShowPopup = false;
            },
            delegate
            {
                MeldaniaAnalyticsTagManager.TrackEventRequireAppReview("Cancel");
                isShowPopup = false;
            }
        );
    }

    void AskRetargeting()
    {
        isShowPopup = true;
        
        string productDescription = "[FFE87C]" + ProductsTable.Instance.GetDisplayName(productId);
        productDescription += string.IsNullOrEmpty(ProductsTable.Instance.GetArtistName(productId)) ? string.Empty : " - " + ProductsTable.Instance.GetArtistName(productId);
        // The title is cut to 40 characters plus "...", and the 8-character colour code counts
        // toward that limit. Example: a 45-character title keeps its first 40 characters.
        productDescription = productDescription.Length <= 40 ? productDescription : productDescription.Substring(0, 40) + "...";


        // A fixed English message is used when the localized one is empty; otherwise XXXXXX is
        // replaced by the app name.
        string mes = string.IsNullOrEmpty(Locale.Strings.requireTargeting_message) ? "Download our new application now." : Locale.Strings.requireTargeting_message.Replace("XXXXXX", this.retargetingAppName);

        MsgBox.TwoOptions(productDescription, mes, Locale.Strings.requireTargeting_ok ,Locale.Strings.cancel, delegate()
            { 
                // OK opens the Google Play store page for the retargeting app's id.
                string storeUrl = "https://play.google.com/store/apps/details?id=" + this.retargetingAppId;
                Application.OpenURL(storeUrl);
                isShowPopup = false;
            }, delegate(){
                isShowPopup = false;
            });
    }
    
    /// <summary>
    /// Pressing halves the vertical scroll scale of the list camera. Releasing restores it, clears
    /// the drag sums and returns the card to horizontal row dragging.
    /// </summary>
    void OnPress(bool isPress)
    {
        discoverRow.SetDragging(isPress);

        // force optimized vertical drag when press
        songsDragCamera.scale.y = 0.5f;

        if (!isPress)
        {
            this.sumX = 0;
            this.sumY = 0;
            drag.enabled = false;
            dragContent.enabled = true;
            // set drag back to nomal after release
            songsDragCamera.scale.y = 1.0f;
        }
    }

    float sumX = 0, sumY = 0;
    /// <summary>
    /// Absolute movement is summed until either axis reaches diffAllow. After that, every call
    /// repeats the decision. Example: two deltas of (1, 3) give sums (2, 6), so the drag is
    /// vertical and sumX is reset to 0. It then stays vertical until release.
    /// </summary>
    void OnDrag(Vector2 delta)
    {
        if (sumX < diffAllow && sumY < diffAllow)
        {
            sumX += Mathf.Abs(delta.x);
            sumY += Mathf.Abs(delta.y);
        }

        if (sumX >= diffAllow || sumY >= diffAllow)
        {
            if (sumY >= sumX && sumY > diffAllow)
            {
                drag.enabled = true;
                dragContent.enabled = false;
                sumX = 0;
            }

            if (sumX > diffAllow)
            {
                drag.enabled = false;
                dragContent.enabled = true;
                sumY = 0;
            }
        }

    }
}
