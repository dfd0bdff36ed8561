/*
 * Drives one compact song row in the paged list. Setup stores the product id and refreshes the
 * playable state and the length and BPM labels. It loads a video or product thumbnail, shows the
 * name and VIP frame, hides the rank image, and caches the Facebook, like, review and retargeting
 * gates for this product. Click checks those gates in order before storing the level id and
 * opening the pre-game dialog. Coming-soon songs are routed to the song info screen instead. Each
 * prompt's success callback clears the matching cached flag, so the next tap gets past that gate.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SmallSongItem: MonoBehaviour
{
    private bool isSongLockedByLevel;

    public GameObject lockSong;
    public Text lockLevel;
    public Text songName;
    public Text lengthLabel;
    public Text bpmLabel;
    public YoutubeThumbnail youtubeThumbnail;
    public AspectRatioFitter ratio;
    public GameObject vipIcon;
    public Image border;
    public Image rank;
    private bool isVip;

    private string productId;
    private bool requireLike;
    private bool requireConnect;
    private bool requireReview;
    private bool requireRetargeting;
    private string retargetingAppId;
    private string retargetingAppName;
    private string requireLikeId;
    private bool playable;


    private string youtubeId;

    private int minimumLevel;

    public void Setup(string productId)
    {
        this.productId = productId;

        // Refresh is called after productId is set because it reads the field, not a parameter.
        Refresh();

        youtubeId = ProductsTable.Instance.GetBackgroundYouTubeVideoId(productId);

        // Without a background video id the product image is loaded instead, in a square aspect.
        // Only products of type "Level" request the "icon" variant.
        if (string.IsNullOrEmpty(youtubeId))
        {
            string thumbnailLevel = string.Empty;
            if (ProductsTable.Instance.GetProductType(productId) == "Level")
            {
                thumbnailLevel = "icon";
            }


            youtubeThumbnail.Load(productId, thumbnailLevel);
            ratio.aspectRatio = 1f;
        }
        else
        {
            youtubeThumbnail.Load(youtubeId);
        }


        songName.text = ProductsTable.Instance.GetDisplayName(productId);


        // All gate flags are snapshots taken here. Changes made elsewhere, such as connecting to
        // Facebook, only reach this row when Setup runs again.
        requireConnect = !FacebookConnect2.IsConnected && FacebookRequirement.IsRequireFacebook(productId);
        requireReview = ProductsTable.Instance.IsRequireReview(productId) && !FacebookRequirement.HasTryReview;
        requireRetargeting = ProductsTable.Instance.GetRequireTargeting(productId, out retargetingAppId, out retargetingAppName);

        FacebookRequirement.CheckRequireLike(productId, out requireLike, out requireLikeId);

        // When no VIP icon is wired, isVip is not read from the table, so the border falls back to
        // the regular frame on a new row.
        if (vipIcon != null)
        {
            isVip = ProductsTable.Instance.IsVIP(productId);
            vipIcon.SetActive(isVip);
        }
        
        border.sprite = GlobalManager.instance.GetSprite("slice_frame_"+(isVip ? "vip":"regular"));

        // The rank image is always hidden on this item.
        rank.gameObject.SetActive(false);
    }

    public void Refresh()
    {
        bool active = ProductsTable.Instance.IsValidToPlay(false, productId);
        bool inactive = ProductsTable.Instance.IsValidToPlay(true, productId);

        playable = false;

        // playable becomes true only if the product is valid to play in at least one of the two
        // checked states and has the sequence-file attribute for the current TheGame mode and
        // difficulty.
        if (active || inactive)
        {
            if (ProductsTable.Instance.HasAttribute(productId, GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty)))
                playable = true;
        }


        string length = ProductsTable.Instance.GetLength(productId);

        // A missing or empty length clears the label, so a reused row never keeps an old value.
        // BPM below follows the same rule.
        if (!string.IsNullOrEmpty(length))
        {
            lengthLabel.text = length;
        }
        else
        {
            lengthLabel.text = string.Empty;
        }


        string bpm = ProductsTable.Instance.GetBPM(productId);

        if (!string.IsNullOrEmpty(bpm))
        {
            bpmLabel.text = bpm;
        }
        else
        {
            bpmLabel.text = string.Empty;
        }

        // The lock overlay is always hidden here, whatever the checks above found.
        lockSong.SetActive(false);

    }

    public void Click()
    {
        // Coming-soon songs, in either state, open the info screen rather than the pre-game
        // dialog. InfoCall still applies the requirement gates first.
        if (ProductsTable.Instance.IsComingSoon(true, productId) || ProductsTable.Instance.IsComingSoon(false, productId))
        {
            InfoCall();
            return;
        }

        // Retargeting takes priority over every other gate and ends the tap.
        if (requireRetargeting)
        {
            AskRetargeting();
            return;
        }

        if (CheckActionRequirement())
        {
            return;
        }

        if (!string.IsNullOrEmpty(productId))
        {
            // Stores the chosen level globally and logs a "view song" event before the pre-game
            // dialog opens with the flag telling it to apply a difficulty change.
            TheGame.LevelId = productId;

            MeldaniaAnalyticsTagManager.TrackEventSongSelectionScreen("view song", productId);

            PreGameDialog_New.applyDifficultyChange = true;

            PreGameDialog_New.Show(productId, TheGame.IsThapsterMode);
        }
    }

    private void InfoCall()
    {
        if (CheckActionRequirement())
        {
            return;
        }

        // After a 2-second fade, the info screen's static product id and back target (the current
        // scene name) are set before its scene loads, so it opens on this song.
        ScreenFader.FadeIn(2f, delegate
        {
            SongInfoScreen.productId = productId;

            SongInfoScreen.overrideBackScreen = UnityEngine.Application.loadedLevelName;

            TheGame.LevelId = productId;

            SceneManager.LoadScene(typeof(SongInfoScreen).Name);
        });
    }


    /// <summary>
    /// Returns true as soon as one gate shows its prompt, so at most one prompt appears per tap.
    /// The order is level lock, Facebook connection, like, review.
    /// </summary>
    private bool CheckActionRequirement()
    {
        if (isSongLockedByLevel)
        {
            ProductLocker.ShowDialog(productId, TheGame.Lane, TheGame.Difficulty);
            return true;
        }

        if (requireConnect)
        {
            AskConnect();
            return true;
        }

        if (requireLike)
        {
            AskLike(requireLikeId);
            return true;
        }

        if (requireReview)
        {
            AskReview();
            return true;
        }

        return false;
    }

    private void AskConnect()
    {
        // Only the OK branch acts: it fades, sets the profile screen's back target to the current
        // scene, and loads that scene asynchronously.
        MsgBox.OKCancel(Locale.Strings.Facebook, Locale.Strings.songSelectRequireFacebook, delegate()
        {
            ScreenFader.FadeIn(2, delegate()
            {
                ProfileScreen.overrideBackScreen = UnityEngine.Application.loadedLevelName;

                SceneManager.LoadSceneAsync(typeof(ProfileScreen).Name);
            });
        });
    }

    private void AskLike(string openGraphId)
    {
        string extraLikeMsg = string.Empty;

        extraLikeMsg = "(" + Locale.Strings.visiFacebookFanPage_commentAndroid + ")";


        string title = Locale.Strings.askLike_like;
        string message = Locale.Strings.songSelectRequireLike1;

        message = message.Replace("YYYYY", extraLikeMsg);

        string facebookPageName = string.Empty;
        // Comparing with the app's fan page id picks the title and template. A custom page uses
        // the second template, with XXXXX replaced by that page's name and YYYYY by the note.
        if (openGraphId == Social.FanpageOpenGraphId)
        {
            title = Locale.Strings.askLike_Thapster;
            facebookPageName = "Thapster";
        }
        else
        {
            facebookPageName = FacebookRequirement.CustomRequireLikeFacebookName(productId);


            message = Locale.Strings.songSelectRequireLike2;
            message = message.Replace("XXXXX", facebookPageName);
            message = message.Replace("YYYYY", extraLikeMsg);
        }

        // "Show", "Okay" and "Cancel" events are all tagged with the same page name, so the
        // outcomes can be matched to the prompt.
        MeldaniaAnalyticsTagManager.TrackEventRequireLike("Show", facebookPageName);
        MsgBox.OKCancel(title, message,
            delegate
            {
                MeldaniaAnalyticsTagManager.TrackEventRequireLike("Okay", facebookPageName);
                FacebookRequirement.SetHasTryLikePage(requireLikeId, true);
    
                ActivityView.Show("Loading...");
                // The counter request runs before the fan page opens, and the loading view hides
                // when it calls back. The response is not checked.
                GenericCounter.Count("Facebook_" + requireLikeId, delegate(ResponseBase r)
                {
                    ActivityView.Hide();
                    ExternalApp.OpenFanpage(openGraphId,
                        delegate
                        {
                            // The like gate for this row is cleared only when the fan page call
                            // completes.
                            requireLike = false;
                        });
                });
            },
            delegate
            {
                MeldaniaAnalyticsTagManager.TrackEventRequireLike("Cancel", facebookPageName);
            }
            );
    }

    private void AskReview()
    {
        MeldaniaAnalyticsTagManager.TrackEventRequireAppReview("Show");

        ExternalApp.OpenReview(
            delegate
            {
                MeldaniaAnalyticsTagManager.TrackEventRequireAppReview("Okay");

                // Sets the shared tried flag for rows set up later, and clears this row's cached
                // copy so its next tap skips the review gate.
                FacebookRequirement.HasTryReview = true;
                requireReview = false;
            },
            delegate
            {
                MeldaniaAnalyticsTagManager.TrackEventRequireAppReview("Cancel");
            });
    }

    private void AskRetargeting()
    {
        string message = ProductsTable.Instance.GetDisplayName(productId);
        // Appends " - artist" only when GetArtistName returns something non-empty. Results over 40
        // characters are truncated to 40 plus "...", e.g. 45 characters become 43.
        message += (ProductsTable.Instance.GetArtistName(productId) == null || ProductsTable.Instance.GetArtistName(productId) == "")
            ? ""
            : " - " + ProductsTable.Instance.GetArtistName(productId);
        message = message.Length <= 40 ? message : message.Substring(0, 40) + "...";

        // Uses fixed English text when the localized message is empty; otherwise the target app
        // name replaces XXXXXX.
        string messageBody = string.IsNullOrEmpty(Locale.Strings.requireTargeting_message) ? "Download our new application now." : Locale.Strings.requireTargeting_message.Replace("XXXXXX", retargetingAppName);

        MsgBox.TwoOptions(message,
            messageBody,
            Locale.Strings.requireTargeting_ok, Locale.Strings.cancel,
            delegate()
            {
                // Builds the Google Play details address from the cached retargeting app id and
                // hands it to the platform to open.
                string url = "https://play.google.com/store/apps/details?id=" + retargetingAppId;
                Application.OpenURL(url);
            },
            delegate()
            {
            }
        );
    }
}
