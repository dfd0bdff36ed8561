/*
 * Drives one song entry in a selection list. SetProduct reads the product's play validity,
 * requirements, best score, flags and star count from the shared tables, fills the labels, and
 * destroys the icons that don't apply. PlayCall and InfoCall are the tap handlers: they pass
 * through the level-lock, coming-soon, retargeting and requirement checks first, and each check
 * that fires opens a dialog and stops the action. While a dialog is open, isShowPopup makes
 * PlayCall ignore further taps. AskLike and AskReview clear their flag on success and call
 * Refresh, which reruns SetProduct with isRefresh set.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The public UI fields are assigned on the prefab. SetProduct may destroy any optional icon and
/// set its field to null, which is why later code null-checks them.
/// </summary>
public class ProductControl : MonoBehaviour
{
	/// <summary>
	/// Set by SetProduct and read by every handler and by ToSortName; NonSerialized keeps Unity
	/// from storing it with the component.
	/// </summary>
	[NonSerialized]
	public string ProductId;

	[NonSerialized]
	public Action purchasedCallback;

	/// <summary>
	/// Invoked when the pre-game dialog opened by PlayCall closes; it may be left null.
	/// </summary>
	public Action onPopupCloseCallback;

	public UILabel NameLabel;
	public UILabel ArtistLabel;
	public UITexture Icon;
	public UILabel PlayModeLabel;
	public UILabel UpperLabel;
	public UILabel TPLabel;
	public UILabel TCLabel;
	public UILabel TicketLabel;
	public UITiledSprite Background;
	public UIStretch BackgroundStretch;
	public UISprite TPSprite;
	public UISprite TCSprite;
	public UISprite TicketSprite;
	public UITable IconGrid;
	public UISprite Icon_Featured;
	public UISprite Icon_TopCharted;
	public UISprite Icon_MyAlbum;
	public UISprite Icon_Free;
	public UISprite Icon_ThapsterMode;
	public UISprite Icon_TC;
	public UISprite Icon_VIP;
	public UIGrid StarGrid;
	public GameObject StartPrefab;
	public GameObject DifficultyRoot;

	public UIAnchor songNameAnchor;
	public UISprite newSprite;
	public UISprite recommendSprite;
	public UILabel lengthLabel;
	public UILabel bpmLabel;
	public RankSprite rankSprite;
	public UIAnchor iconsAnchor;
	public GameObject lockIcon;
	public UILabel lockLV;
	public GameObject playIcon;

	/// <summary>
	/// Only when this is true and the product is playable does SetProduct blank the mode and price
	/// labels for a product with a pending requirement.
	/// </summary>
	private bool enableRequirementUI;
	private bool playable = false;
	private bool isComingSoon = false;
	private bool requireLike = false;
	private bool requireConnect = false;
	private bool requireReview = false;
	private bool requireRetargeting = false;
	private string retargetingAppId;
	private string retargetingAppName;
	private string requireLikeId;
	/// <summary>
	/// Updated only when lockIcon is assigned, so without a lock icon the entry never counts as
	/// level-locked.
	/// </summary>
	private bool isSongLockedByLevel = false;
	private int minimumLevel;
	/// <summary>
	/// True while one of the Ask dialogs is open; PlayCall returns early while it is set.
	/// </summary>
	private bool isShowPopup = false;
	/// <summary>
	/// True only when the product is playable in the alternate mode but not in classic; when both
	/// are valid, classic wins.
	/// </summary>
	private bool isDefaultThapsterMode = false;
	
	/// <summary>
	/// Checks in priority order: level lock, then Facebook connect, then like, then review. The
	/// first one that applies opens its dialog and returns true, so the caller aborts. Retargeting
	/// is not checked here; PlayCall handles it separately.
	/// </summary>
	private bool CheckActionRequirement()
	{
		if (isSongLockedByLevel)
		{
			ProductLocker.ShowDialog(ProductId, TheGame.Lane, TheGame.Difficulty);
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

	private void AskLike(string openGraphId)
	{
		// Set before the dialog opens so taps on the entry are ignored until a callback clears it.
		isShowPopup = true;

		string suffix = string.Empty;
		
		// The localized comment is wrapped in parentheses and substituted for the YYYYY
		// placeholder in whichever message is chosen.
		suffix = "(" + Locale.Strings.visiFacebookFanPage_commentAndroid + ")";

		string title = Locale.Strings.askLike_like;
		string message = Locale.Strings.songSelectRequireLike1;
		message = message.Replace("YYYYY", suffix);

		string facebookPageName = string.Empty;

		// The shared fan page keeps the first message. Any other page swaps in the second message,
		// with the page name from FacebookRequirement replacing XXXXX.
		if (openGraphId == Social.FanpageOpenGraphId)
		{
			title = Locale.Strings.askLike_Thapster;
			facebookPageName = "Thapster";
		}
		else
		{
			facebookPageName = FacebookRequirement.CustomRequireLikeFacebookName(ProductId);
			message = Locale.Strings.songSelectRequireLike2;
			message = message.Replace("XXXXX", facebookPageName);
			message = message.Replace("YYYYY", suffix);
		}
		
		MeldaniaAnalyticsTagManager.TrackEventRequireLike("Show", facebookPageName);

		MsgBox.OKCancel(title, message, () =>
		{
			{
				MeldaniaAnalyticsTagManager.TrackEventRequireLike("Okay", facebookPageName);
				
				// The attempt is recorded before the page opens. The page itself opens only after
				// the counter request responds, which is why the loading view covers the wait.
				FacebookRequirement.SetHasTryLikePage(requireLikeId, true);
				ActivityView.Show("Loading...");
				GenericCounter.Count("Facebook_" + requireLikeId, (gcResponse) => {
					ActivityView.Hide();

					ExternalApp.OpenFanpage(openGraphId, delegate() {
						// Clearing requireLike before Refresh matters less than the refresh
						// itself: with isRefresh set, SetProduct forces requireLike to false
						// instead of re-reading it.
						requireLike = false;
						isShowPopup = false;
						Refresh();
					});
				});

				return;
			}
		}, () => {
			MeldaniaAnalyticsTagManager.TrackEventRequireLike("Cancel", facebookPageName);

			isShowPopup = false;
		}, false);
	}
	
	private void AskConnect()
	{
		isShowPopup = true;

		MsgBox.OKCancel(Locale.Strings.Facebook, Locale.Strings.songSelectRequireFacebook, () =>
		{
			// Fades for two seconds, then loads the profile scene asynchronously.
			// overrideBackScreen records the current scene so the profile screen can return here.
			ScreenFader.FadeIn(2.0f, () =>
			{
				ProfileScreen.overrideBackScreen = Application.loadedLevelName;
				UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(typeof(ProfileScreen).Name);
			});

			// Cleared right after the fade starts, not when the scene finishes loading.
			isShowPopup = false;
		}, () =>
		{
			isShowPopup = false;
		}, false);
	}

	private void AskReview()
	{
		isShowPopup = true;
		
		MeldaniaAnalyticsTagManager.TrackEventRequireAppReview("Show");

		ExternalApp.OpenReview(
			callback: () => {
				MeldaniaAnalyticsTagManager.TrackEventRequireAppReview("Okay");

				// HasTryReview is static, so once it is set, every entry's next SetProduct
				// computes requireReview as false.
				FacebookRequirement.HasTryReview = true;
				requireReview = false;
				Refresh ();

				isShowPopup = false;
			},
			cancelCallback: () => {
				MeldaniaAnalyticsTagManager.TrackEventRequireAppReview("Cancel");

				isShowPopup = false;
			});
	}

	private void AskRetargeting()
	{
		isShowPopup = true;
		
		string songName = "[FFE87C]" + ProductsTable.Instance.GetDisplayName(ProductId);
		songName += string.IsNullOrEmpty(ProductsTable.Instance.GetArtistName(ProductId)) ? string.Empty : " - " + ProductsTable.Instance.GetArtistName(ProductId);
		// The color markup prefix counts toward the 40 characters. A 45-character string becomes
		// its first 40 characters plus "...", so 43 in all.
		songName = songName.Length <= 40 ? songName : songName.Substring(0, 40) + "...";

		// Falls back to a fixed English message when the localized text is empty; otherwise the
		// app name replaces XXXXXX.
		string message = string.IsNullOrEmpty(Locale.Strings.requireTargeting_message) ? "Download our new application now." : Locale.Strings.requireTargeting_message.Replace("XXXXXX", retargetingAppName);
		
		MsgBox.TwoOptions(songName, message,
		                  Locale.Strings.requireTargeting_ok,
		                  Locale.Strings.cancel,
		                  () => {
			
			// Opens the Play Store listing for the retargeted app id. isShowPopup is cleared right
			// away because no result comes back.
			string url = "https://play.google.com/store/apps/details?id=" + retargetingAppId;
			Application.OpenURL(url);
			isShowPopup = false;
		}, () => {
			isShowPopup = false;
		}, false);
	}
	
	/// <summary>
	/// The order of checks matters. The lock dialog comes before the popup guard, so it can open
	/// even while another dialog is up. Coming-soon in either mode redirects to InfoCall.
	/// Retargeting is checked before playability. An unplayable entry returns silently. Only after
	/// CheckActionRequirement passes are the level and analytics set and the pre-game dialog shown.
	/// </summary>
	public void PlayCall()
	{
		if (isSongLockedByLevel)
		{
			ProductLocker.ShowDialog(ProductId, TheGame.Lane, TheGame.Difficulty);
			return;
		}

		if (isShowPopup)
			return;

		// Checks both modes, the first argument being the mode flag, so coming-soon in either one
		// counts.
		if (ProductsTable.Instance.IsComingSoon(true, ProductId) || ProductsTable.Instance.IsComingSoon(false, ProductId))
		{ 
			InfoCall();
			return;
		}
		
		if (requireRetargeting)
		{
			AskRetargeting();
			return;
		}
		
		if (!playable)
			return;

		if (CheckActionRequirement())
		{
			return;
		}

		// Must be set before PreGameDialog.Show, which receives the same product id.
		TheGame.LevelId = ProductId;

		MeldaniaAnalyticsTagManager.TrackEventSongSelectionScreen("view song", ProductId);
		
		PreGameDialog.Show(ProductId, isDefaultThapsterMode, () => {
			if (onPopupCloseCallback != null)
			{
				onPopupCloseCallback();
			}
		});
	}

	/// <summary>
	/// Runs the requirement checks itself because it is also called directly, not only from
	/// PlayCall.
	/// </summary>
	public void InfoCall()
	{
		if (CheckActionRequirement())
		{
			return;
		}

		// The song info screen reads these static fields after the scene loads, so they are
		// assigned before LoadScene in the fade callback.
		ScreenFader.FadeIn(2.0f, () =>
		{
			SongInfoScreen.productId = ProductId;
			
			SongInfoScreen.overrideBackScreen = Application.loadedLevelName;
			TheGame.LevelId = ProductId;
			TheGame.IsThapsterMode = isDefaultThapsterMode;
			UnityEngine.SceneManagement.SceneManager.LoadScene(typeof(SongInfoScreen).Name);
		});
	}

	public void SetNameWithRank ()
	{
		int rank = TopChartTable.Instance.GetCurrentRank (ProductId);
		string name = ProductsTable.Instance.GetDisplayName (ProductId);
		string nameString = !string.IsNullOrEmpty (name) ? name : "-";
		// With rank 3 and name "Song", the label reads as markup, "3", two spaces, markup, "Song".
		nameString = "[F5E976]" + rank + "  [FFFFFF]" + nameString;
		NameLabel.text = nameString;
		// The time-left suffix is appended before scaling so the scale fits the full text.
		AppendNameWithTimeLeft ();
		UpdateNameScale ();
	}
	
	public void SetNameWithoutRank()
	{
		string name = ProductsTable.Instance.GetDisplayName(ProductId);
		NameLabel.text = !string.IsNullOrEmpty(name) ? name : "-";
		AppendNameWithTimeLeft ();
		UpdateNameScale();
	}

	/// <summary>
	/// Appends a promotion countdown only when the product has an expire date that parses; an empty
	/// or unparsable date leaves the name unchanged.
	/// </summary>
	private void AppendNameWithTimeLeft ()
	{
		// Only show for songs not yet bought
		if (!InventoryTable.Instance.HasProduct(ProductId))
		{
			string PromoExpireTime = ProductsTable.Instance.GetExpireDate(ProductId);
			if (!string.IsNullOrEmpty(PromoExpireTime))
			{
				DateTime PromoExpireDateTime;
				bool parsed = DateTimeLib.TryParseDateString(PromoExpireTime, out PromoExpireDateTime);
				if (parsed)
				{
					TimeSpan PromoTimeLeft = PromoExpireDateTime - DateTimeLib.ThapsterTime;
					// One day is added to the difference. An expiry parsed 10 hours ahead of
					// ThapsterTime therefore shows as 1 day 10 hours left.
					PromoTimeLeft = PromoTimeLeft.Add(TimeSpan.FromDays(1) );
					string promoString = DateTimeLib.GetTimeSpanString(PromoTimeLeft, 30);
                
					// GetTimeSpanString can return empty, in which case nothing is appended.
					if (!string.IsNullOrEmpty(promoString))
					{
						NameLabel.text += " [F5A9A9](" + promoString + " left)";
					}
				}
			}
		}
	}
    
	private void UpdateNameScale()
	{
		UIHelper.AutoScaleLabel(NameLabel, 0.85f);
	}

	/// <summary>
	/// Rebuilds the entry with isRefresh set. requireLike is forced false and the stars are not
	/// instantiated again, which avoids duplicate stars in StarGrid.
	/// </summary>
	void Refresh ()
	{
		SetProduct (ProductId, true);
	}

	public void SetProduct (string productId)
	{
		SetProduct (productId, false);
	}

	public void SetProduct (string productId, bool isRefresh)
	{
		ProductId = productId;

		// Playmode
		playable = false;
		
		bool classicValid = ProductsTable.Instance.IsValidToPlay(false, productId);
		bool thapValid = ProductsTable.Instance.IsValidToPlay(true, productId);
		isDefaultThapsterMode = false;
		
		if (!classicValid && thapValid)
		{
			// Default thapster mode
			isDefaultThapsterMode = true;
		}
		
		
		// The like requirement is read only on the first call; on a refresh it is forced off.
		if (!isRefresh)
		{
			FacebookRequirement.CheckRequireLike(productId, out requireLike, out requireLikeId);
		}
		else
		{
			requireLike = false;
		}

		requireConnect = !FacebookConnect2.IsConnected && FacebookRequirement.IsRequireFacebook(productId);
		requireReview = ProductsTable.Instance.IsRequireReview(productId) && !FacebookRequirement.HasTryReview;
		
		// Fills retargetingAppId and retargetingAppName through out parameters for AskRetargeting.
		requireRetargeting = ProductsTable.Instance.GetRequireTargeting(productId, out retargetingAppId, out retargetingAppName);
		
		if (TPSprite != null)
			TPSprite.enabled = false;
		if (TCSprite != null)
			TCSprite.enabled = false;
		if (TicketSprite != null)
			TicketSprite.enabled = false;


		// --------------------------------------------------------

		float? bestAcc = AccountScoresTable.Instance.GetBestAccuracy(isDefaultThapsterMode, productId, TheGame.Mode, TheGame.Difficulty);
		// The best accuracy is looked up for the chosen mode and the current game mode and
		// difficulty. With no record, the rank sprite is destroyed and the field nulled, so the
		// lock code below skips it.
		if (bestAcc != null)
		{
			rankSprite.gameObject.SetActive(true);
			rankSprite.SetRank(HitEval.EvalRecord.GetRank((float) bestAcc));
		}
		else if (rankSprite != null)
		{
			// remove rank sprite if we don't have best score
			Destroy(rankSprite.gameObject);
			rankSprite = null;
		}

		// ---------------------------------------------------------

		// Artist label
		string artistId = ProductsTable.Instance.GetArtistId(productId);
		string artistString = ArtistsTable.Instance.GetArtistName(artistId);
		// A missing artist name shows as "-".
		ArtistLabel.text = !string.IsNullOrEmpty(artistString) ? "[66FF99]" + artistString : "-";
		UIHelper.AutoScaleLabel(ArtistLabel, 0.85f);
        
		
		// Secondary Label
		// -----------------------------------------------------------------------------
		UpperLabel.text = ProductsTable.Instance.GetMessage_ProductItem(productId);
		// The product's own message takes priority; the FSD promotion text is used only when that
		// message is empty. Later steps may still replace or blank this label.
		if (string.IsNullOrEmpty(UpperLabel.text))
		{
			if (Promotions.IsFSD(productId))
			{
				UpperLabel.text = Locale.Strings.songSelectFSD;
			}
		}
		
		// Remove icon
		// -------------------------------------------------------------
		int ArcadeThapPoint = ProductsTable.Instance.GetDiscountedArcadeThapPoint(productId);
		int ArcadeThapCoin = ProductsTable.Instance.GetArcadeThapCoin(productId);
		int TicketThapPoint = ProductsTable.Instance.GetThapsterModeTicket(productId);
		
		// TP
		string TPString = string.Empty;
		// TC
		string TCString = string.Empty;
		// Ticket
		string TicketString = string.Empty;
		// Play mode
		string playModeString = string.Empty;
		
		// Featured
		if (Icon_Featured != null)
		{
			if (!ProductsTable.Instance.IsFeatured(isDefaultThapsterMode, productId))
			{
				Destroy(Icon_Featured.gameObject);
				Icon_Featured = null;
			}
		}
        
        
		// Top Charted
		if (Icon_TopCharted != null)
		{
			int rank = TopChartTable.Instance.GetCurrentRank(productId);
			// A rank of 0 is treated as not on the top chart.
			if (rank == 0)
			{
				Destroy(Icon_TopCharted.gameObject);
				Icon_TopCharted = null;
			}
		}
        
		// MyAlbum
		if (Icon_MyAlbum != null)
		{
			bool haveBuy = InventoryTable.Instance.HasProduct(productId);
			if (!haveBuy)
			{
				Destroy(Icon_MyAlbum.gameObject);
				Icon_MyAlbum = null;
			}
		}
		
		// Free
		if (Icon_Free != null)
		{
			Destroy(Icon_Free.gameObject);
			Icon_Free = null;
		}

		// Thapster mode
		if (Icon_ThapsterMode != null)
		{
			Destroy(Icon_ThapsterMode.gameObject);
			Icon_ThapsterMode = null;
		}
		
		
		if (Icon_TC != null && !ProductsTable.Instance.IsAllowThapCoin(productId))
        {
            Destroy(Icon_TC.gameObject);
            Icon_TC = null;
        }
		
		if (Icon_VIP != null && !ProductsTable.Instance.IsVIP(productId))
        {
            Destroy(Icon_VIP.gameObject);
            Icon_VIP = null;
        }
		
		// Asks the table to re-lay itself out after the destroyed icons leave gaps.
		IconGrid.repositionNow = true;
		
		string defaultPlayModeString = "Play";
		playModeString = "Play";
		
		// There are three outcomes. Valid in either mode leads to the sequence-file check.
		// Otherwise an expired product shows Expired, and anything else shows Coming Soon.
		if (classicValid || thapValid)
		{
			if (ProductsTable.Instance.HasAttribute(productId, GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty)))
			{
				playable = true;

				

				// playModeString carries the colored, localized text for the labels.
				// defaultPlayModeString keeps the plain mode name, the same names ToSortName
				// compares against.
				string playMode = PlayRequest.PredictPlayMode(isDefaultThapsterMode, productId);
				
				defaultPlayModeString = playMode;
				// Arcade

				
				if (playMode == "Arcade" || playMode == "DcArcade")
				{
					if (isDefaultThapsterMode)
					{
						playModeString = "Play";
					}
					else
					{

						playModeString = Locale.Strings.productPremium;
						// Outside the alternate mode, an arcade product reads as premium. Once the
						// free limit is reached it shows the limit twice, so a limit of 3 reads
						// "3/3".
						if (AccountPlaysTable.Instance.ReachedFreeLimit(productId))
						{
							int FreeDailyLimit = ProductsTable.Instance.GetFreeDailyLimit(productId);
							playModeString = Locale.Strings.productLimited + " [F78181]" + (FreeDailyLimit) + "/" + FreeDailyLimit;
                        }
					}
				}

				if (playMode == "Purchased")
				{
					playModeString = Locale.Strings.productPurchased;
				}
				else if (playMode == "Free")
				{
					playModeString = "[87F717]" + Locale.Strings.productFree;
                    if (isDefaultThapsterMode)
					{
						
                    }
                    else
                    {
                        int FreeDailyLimit = ProductsTable.Instance.GetFreeDailyLimit(productId);
                        // A positive daily limit shows the quota string, labeled as an event
                        // during an FSD promotion and as free today otherwise. A zero limit shows
                        // plain Free.
                        if (playMode == "Free" && FreeDailyLimit > 0)
                        {
                            // Free promotion period
                            if (Promotions.IsFSD(productId))
                            {
                                playModeString = Locale.Strings.productEvent + " [FFFFFF]" + ProductsTable.Instance.GetFreeQuotaString(productId);
                            }
                            else
                            {
                                playModeString = Locale.Strings.productFreeToday + " [FFFFFF]" + ProductsTable.Instance.GetFreeQuotaString(productId);
                            }
                        }
                        else
                        {
                            playModeString = "[87F717]" + Locale.Strings.productFree;
                        }
                    }
				}
				else if (playMode == "Pass")
				{
					
					playModeString = "[87F717]Pass";
					// Pass shows today's pass plays against the account limit, for example 2 of 5
					// as "(2/5)". The count is shown only when the limit is positive.
					int usage = AccountPlaysTable.Instance.GetPlayCount(productId, "PassPlay");
					if (AccountPortal.CurrentAccountPassDailyLimit > 0)
					{
                        playModeString += " [FFFFFF](" + (usage + "/" + AccountPortal.CurrentAccountPassDailyLimit) + ")";
					}
				}
				
				// Early access overrides whatever secondary text was chosen above.
				if (ProductsTable.Instance.IsThapsterModeEarlyAccess(productId))
				{
					UpperLabel.text = "Early Access";
				}


                // Stars are created only on the first call. The last star becomes the icons
                // anchor's container, so with 3 stars the icons line up against the third.
                if (!isRefresh)
                {
                    int stars = ProductsTable.Instance.GetStars(productId, TheGame.Lanes, TheGame.Difficulty);
                    for (int i = 0; i < stars; i++)
                    {
                        GameObject star = Instantiate(StartPrefab) as GameObject;
                        star.transform.parent = StarGrid.transform;
                        star.transform.localScale = new Vector3(17, 17, 1);

                        if (i == stars - 1)
                        {
                            iconsAnchor.widgetContainer = star.GetComponent<UISprite>();
                        }
                    }
                    StarGrid.repositionNow = true;
                }
            }
            else
            {
				playModeString = "[FAAFBE]N/A";
				defaultPlayModeString = "N/A";
			}
		}
		else if (ProductsTable.Instance.IsExpired(isDefaultThapsterMode, productId, false)) // catalogViewOnly
		{
			playModeString = "[F5A9A9]Expired";
			defaultPlayModeString = "Expired";
		}
		else
		{
			playModeString = "[82CAFA]" + (isDefaultThapsterMode ? "Coming Soon" : Locale.Strings.productComingSoon);
			defaultPlayModeString = "Coming Soon";
		}

		// For an unplayable entry, the difficulty, price sprites, icon grid, length and BPM are
		// hidden. The whole entry is then deactivated unless it is both coming soon and in YouTube
		// mode.
		if (!playable)
		{
			DifficultyRoot.SetActive(false);
			
			if (TPSprite != null)
				TPSprite.gameObject.SetActive(false);
			if (TCSprite != null)
				TCSprite.gameObject.SetActive(false);
			if (TicketSprite != null)
				TicketSprite.gameObject.SetActive(false);

			IconGrid.gameObject.SetActive(false);
			lengthLabel.gameObject.SetActive(false);
			bpmLabel.gameObject.SetActive(false);
            
            if (!ProductsTable.Instance.IsComingSoon(ProductId) || !TheGame.IsYoutubeMode())
            {
                gameObject.SetActive(false);
            }
		}
		else
		{
			string length = ProductsTable.Instance.GetLength(productId);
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
                bpmLabel.text = "[FFFFFF]BPM[F5E976]" + bpm;
            }
			else
			{
                bpmLabel.text = string.Empty;
            }

			// The secondary label shows the play mode when the product is owned. It also does so
			// for a free-daily product outside the alternate mode, but only if no other secondary
			// text was set.
			if (InventoryTable.Instance.HasProduct(productId) || (!isDefaultThapsterMode && ProductsTable.Instance.IsFreeDaily(productId) && string.IsNullOrEmpty(UpperLabel.text)))
			{
				// have purchased or free daily 
				// Secondary Label
				// -----------------------------------------------------------------------------
				UpperLabel.text = playModeString;
			}
		}
		
		
		if (newSprite != null)
		{
			newSprite.enabled = false;
		}
		
		if (recommendSprite != null)
		{
			recommendSprite.enabled = false;
		}

		if (PlayModeLabel != null)
		{
			PlayModeLabel.enabled = true;
			PlayModeLabel.text = playModeString;
		}
		
		if (TPLabel != null)
		{
			
			TPLabel.enabled = true;
			TPLabel.text = TPString;
		}
		
		if (TCLabel != null)
		{
			
			TCLabel.enabled = true;
			TCLabel.text = TCString;
		}
		
		if (TicketLabel != null)
		{
			TicketLabel.enabled = true;
			TicketLabel.text = TicketString;
		}
		
		
		
		// In classic mode with no coin text, the TP label shifts to x = 39.
		if (TPLabel != null && !isDefaultThapsterMode && string.IsNullOrEmpty(TCString))
		{
			Vector3 newpos = TPLabel.transform.localPosition;
			newpos.x = 39;
			TPLabel.transform.localPosition = newpos;
		}
		
		// With shopping disabled, the TP label and the TP and ticket sprites are hidden even after
		// being enabled above.
		if (!ClientSettings.IsShoppingEnabled)
		{
			if (TPLabel != null)
			{
				
				TPLabel.enabled = false;
			}
			
			if (TPSprite != null)
			{
				TPSprite.enabled = false;
			}
			
			if (TicketSprite != null)
			{
				TicketSprite.enabled = false;
			}
		}
		
		// Require action
		if (enableRequirementUI && playable)
		{
			// Any pending requirement blanks the price, mode and secondary text, so the entry
			// shows no play details until the requirement is met.
			if (requireLike || requireConnect || requireReview || requireRetargeting)
			{
				if (TPSprite != null)
					TPSprite.enabled = false;
				if (TCSprite != null)
					TCSprite.enabled = false;
				if (TicketSprite != null)
					TicketSprite.enabled = false;
				
				if (PlayModeLabel != null)
					PlayModeLabel.text = string.Empty;
				UpperLabel.text = string.Empty;
				
				if (TPLabel != null)
					TPLabel.text = string.Empty;
				if (TCLabel != null)
					TCLabel.text = string.Empty;
				if (TicketLabel != null)
					TicketLabel.text = string.Empty;
				
				if (newSprite != null)
					newSprite.enabled = false;
				if (recommendSprite != null)
					recommendSprite.enabled = false;
			}
		}

		// Lock
		if (lockIcon != null)
		{
			// Evaluated last so it overrides earlier visibility: a locked song hides its rank and
			// play icons and shows the minimum level, for example "Lv.5".
			isSongLockedByLevel = ProductLocker.IsLockedSong(productId);
			lockIcon.SetActive(isSongLockedByLevel);

			if (rankSprite != null)
				rankSprite.gameObject.SetActive(!isSongLockedByLevel);
			
			if (playIcon != null)
				playIcon.gameObject.SetActive(!isSongLockedByLevel);

			if (isSongLockedByLevel)
			{
				minimumLevel = ProductLocker.GetMinimumLevel(productId);
				string levelString = "Lv." + minimumLevel;
				lockLV.text = levelString;
			}
		}
	}
	
	/// <summary>
	/// Builds a sort key from three parts: "0" for new products or "1" otherwise, a suffix for the
	/// plain play-mode name, and the star count. A new purchased song with 4 stars gives "0_0_4".
	/// </summary>
	private string ToSortName(string controlName)
	{
		string defaultName = ProductsTable.Instance.IsNew(isDefaultThapsterMode, ProductId) ? "0" : "1";
		string controlTypeSuffix = string.Empty;
		
		if (controlName == "Purchased")
		{
			controlTypeSuffix = "_0";
		}
		else if (controlName == "Pass")
		{
			controlTypeSuffix = "_1";
		}
		else if (controlName == "Free")
		{
			// A free product with a positive daily limit sorts before one without a limit ("_2"
			// before "_3").
			int usage = ProductsTable.Instance.GetFreeDailyLimit(ProductId);

			if (usage > 0)
			{
				controlTypeSuffix = "_2";
			}
			else
			{
				controlTypeSuffix = "_3";
			}
		}
		else if (controlName == "Arcade")
		{
			controlTypeSuffix = "_4";
		}
		else if (controlName == "DcArcade")
		{
			controlTypeSuffix = "_5";
		}
		else if (controlName == "Coming Soon")
		{
			controlTypeSuffix = "_6";
		}
		else if (controlName == "N/A")
		{
			controlTypeSuffix = "_7";
		}
		else
		{
			// Any other mode name, such as Expired, falls to "_9" and sorts after all the named
			// modes.
			controlTypeSuffix = "_9";
		}
		
		string starSuffix = "_" + ProductsTable.Instance.GetStars(ProductId, TheGame.Lanes, TheGame.Difficulty);

		return defaultName + controlTypeSuffix + starSuffix;
	}
}
