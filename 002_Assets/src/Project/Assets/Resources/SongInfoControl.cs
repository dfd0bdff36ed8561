/*
 * Drives the song info panel for one product. SetProduct loads the product's name, artist, label,
 * badges, icon download and trophy window, then calls UpdateControl. UpdateControl decides whether
 * the current mode and difficulty can be played and shows either the scores, leaderboard and
 * buy/play buttons, or a "not available" state. It runs again after a purchase or a Facebook
 * sign-in. isDefaultThapsterMode, set in SetProduct, selects which score and release data every
 * lookup uses.
 */
using UnityEngine;
using System;

public class SongInfoControl : MonoBehaviour
{
	string productId;
	bool playable;
	
	public UITexture	image;
	public UILabel		songName;
	public UILabel		artist;
	public UILabel musicLabel;
	public UILabel		message;
	public UILabel		bestAccuracy;
	public UILabel		highScore;
	public UILabel		maxCombo;
	public UILabel		maxPerfect;
	public UILabel bestPerfectText;
	public GameObject	score;
	public GameObject	buyButton;
	public GameObject	playButton;
	public GameObject	saleTag;
	public UILabel		buyButton_label;
	public UILabel		playButton_label;
	public GameObject NA;
	public UILabel NAtext;
	public UILabel NAText2;
	public GameObject ModeUI;
	public TP			buyTP;
	public TP			playTP;
	public GameObject bestRank;
	public RankSprite	bestRankIcon;
	public PlayerBar	playerBar;
	public GameObject	leaderboard;
	public LeaderboardControl	leaderboardControl;
	
	public UILabel	levelDesigner;
	public FacebookSignIn 		facebookSignIn;
	
	public SongBadges songBadges;
	public TrophyWindow trophyWindow;
	
	LevelDownloadTransaction 	downloadIcon;
	public DatabaseHubTransaction			purchaseTransaction;
	public UILabel bestScore;
	public UILabel bestCombo;
	public GameObject subButton;
	

	int buyErrorCount;
	bool isDefaultThapsterMode;
	
	void Awake()
	{
		levelDesigner.gameObject.SetActive(false);
		bestRank.SetActive(false);
		subButton.gameObject.SetActive(false);
		// This handler is removed again in OnDestroy.
		facebookSignIn.OnSignedIn += OnFacebookSignedIn;
		SetLocaleText();
	}
	
	void SetLocaleText()
	{
		bestScore.text = Locale.Strings.SongInfoScreen_bestScore;
		bestCombo.text = Locale.Strings.SongInfoScreen_bestCombo;		
	}

	void OnDestroy()
	{
		// Any icon download still pending is aborted, so its callback does not write into a
		// destroyed texture.
		if (downloadIcon != null)
			downloadIcon.Abort();
		facebookSignIn.OnSignedIn -= OnFacebookSignedIn;
	}
	
	void OnFacebookSignedIn(bool success, string fbid)
	{
		if (success)
			playerBar.ToggleOn();
		// Passing true runs leaderboard Setup again, not only Refresh.
		UpdateControl(true);
	}
	
	
	public void PlayCall()
	{
		// playable is set only by UpdateControl.
		if (!playable)
			return;
		
		PreGameDialog.Show(productId, isDefaultThapsterMode);
	}
	

	public void BuyCall()
	{
		// If the tutorial consumes the tap, nothing is bought.
		if (Tutorial.Signal(buyButton, null))
			return;
		
		// A non-null transaction blocks a second purchase. Every outcome callback below clears it.
		if (purchaseTransaction != null)
			return;
		
		ProductPurchase.DoClientBuy(
			
			productId, 
			
			trans => purchaseTransaction = trans,
			
			()=> {purchaseTransaction = null; },
			
			()=>
			{
				purchaseTransaction = null;
				
				playerBar.ToggleOn();
				
				// false refreshes the leaderboard without rebuilding it.
				UpdateControl(false);
				
				MsgBox.OK(Locale.Strings.success,Locale.Strings.purchaseCompleted);
			},
			
			()=> {purchaseTransaction = null; },
			
			()=> {purchaseTransaction = null; },
			
			SongPurchaseLocation.SongInfoScreen,
			true,
			image.mainTexture as Texture2D
		);
	}


	public void SetProduct(string productId)
	{
		this.productId = productId;
		
		var item = ProductsTable.Instance.ddbTable.GetItem(productId);
		// For an unknown product the id is stored but no fields change.
		if (item == null)
			return;
		
		isDefaultThapsterMode = false;
		bool proMode = ProductsTable.Instance.IsValidToPlay(false, productId);
		bool mintMode = ProductsTable.Instance.IsValidToPlay(true, productId);
		// Thapster mode becomes the default only when pro play is invalid and mint play is valid.
		// With pro false and mint true the result is true, and with both true it is false.
		if (!proMode && mintMode)
		{
			isDefaultThapsterMode = true;
		}
		string displayName = ProductsTable.Instance.GetDisplayName(productId);
		songName.text = !String.IsNullOrEmpty(displayName) ? displayName : string.Empty;
		UIHelper.AutoScaleLabel(songName);
			
		string artistId = ProductsTable.Instance.GetArtistId(productId); 
		string artist_ = ArtistsTable.Instance.GetArtistName(artistId);
		// The bracketed hex value is an NGUI colour tag placed in front of the artist name.
		artist.text = !String.IsNullOrEmpty(artist_) ? "[66FF99]"+artist_ : string.Empty;
		UIHelper.AutoScaleLabel(artist);
		
		message.text = ProductsTable.Instance.GetMessage_SongInfo(productId);
		
		songBadges.Setup(productId);

		string labelId = ProductsTable.Instance.GetLabelId(productId);	
		string musicLabel_ = MusicLabelsTable.Instance.GetMusicLabelName(labelId);
		musicLabel.text = !String.IsNullOrEmpty(musicLabel_) ? musicLabel_ : string.Empty;
		
		saleTag.SetActive(ProductsTable.Instance.IsDiscounting(productId));
		
		downloadIcon = LevelDownloader.Download(productId,
			
			t =>
			{
				if (t.IsSuccess)
				{
					t.FinalizeDownload();
					var texture = t.GetDownloadedGraphic("icon");
					if (texture != null)
						image.mainTexture = texture;
				}
				
				// The handle is cleared once done, so OnDestroy aborts only downloads that have
				// not finished.
				downloadIcon = null;
			},

			GameModeKeys.GetGraphicFileKey("icon")
		);
		
		trophyWindow.Set(isDefaultThapsterMode, productId, TheGame.Mode, TheGame.Difficulty);	
				
		UpdateControl(true);
	}
	
	void UpdateControl(bool requeryLeaderboard)
	{
		bestPerfectText.text = isDefaultThapsterMode? Locale.Strings.HomeScreen_bestThapsterColor : Locale.Strings.SongInfoScreen_bestPerfect;
		buyButton_label.text = Locale.Strings.SongInfoScreen_buy;
		playButton_label.text = Locale.Strings.SongInfoScreen_play;

		// Play stays disabled unless every check below passes.
		playable = false;

		bool isReleased = ProductsTable.Instance.IsReleased (isDefaultThapsterMode, productId);
		bool isExpired = ProductsTable.Instance.IsExpired (isDefaultThapsterMode, productId, false);
		if (isReleased && !isExpired)
		{
			// The product must hold a sequence file for the current mode and difficulty. Otherwise
			// the mode is shown as not available.
			if (ProductsTable.Instance.HasAttribute(productId, GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty)))
			{
				playable = true;
				
				NA.SetActive(false);
				score.SetActive(true);
								
				int? bestScore = AccountScoresTable.Instance.GetBestScoreNullable(isDefaultThapsterMode, productId, TheGame.Mode, TheGame.Difficulty);
				int? bestCombo = AccountScoresTable.Instance.GetBestComboNullable(isDefaultThapsterMode, productId, TheGame.Mode, TheGame.Difficulty);
				int? bestPerfect = AccountScoresTable.Instance.GetBestPerfectNullable(isDefaultThapsterMode, productId, TheGame.Mode, TheGame.Difficulty);
				if (bestScore.HasValue)
				{
					// The three counters start at 0, 0.2 and 0.4 seconds so they animate one after
					// another.
					AnimateNumber.Animate(highScore, 0, bestScore.Value, 0.0f, 0.6f, 1f, 1, "");
				}
				else
				{
					highScore.text = Locale.Strings.Leaderboard_noRecord;
				}
				if (bestCombo.HasValue)
				{
					AnimateNumber.Animate(maxCombo, 0, bestCombo.Value, 0.2f, 0.6f, 1f, 1, "");
				}
				else
				{
					maxCombo.text = Locale.Strings.Leaderboard_noRecord;
				}
				if (bestPerfect.HasValue)
				{
					AnimateNumber.Animate(maxPerfect, 0, bestPerfect.Value, 0.4f, 0.6f, 1f, 1, "");
				}
				else
				{
					maxPerfect.text = Locale.Strings.Leaderboard_noRecord;
				}

				float? bestAccuracy_ = AccountScoresTable.Instance.GetBestAccuracy(isDefaultThapsterMode, productId, TheGame.Mode, TheGame.Difficulty);
				if (bestAccuracy_.HasValue)
				{
					bestRank.SetActive(true);
					bestRankIcon.SetRank(HitEval.EvalRecord.GetRank(bestAccuracy_.Value));
					// Accuracy is a fraction, so 0.9876 is shown as "98.76%".
					bestAccuracy.text = bestAccuracy_.Value.ToString("0.##%");
				}
				else
				{
					bestAccuracy.text = "No Record";
				}
	
				leaderboard.SetActive(true);
				
				if (requeryLeaderboard)
					leaderboardControl.Setup(isDefaultThapsterMode, productId, TheGame.Mode, TheGame.Difficulty);
				
				leaderboardControl.Refresh();
				
				buyButton.SetActive(true);
				playButton.SetActive(true);
				
				// Buy is hidden when the product cannot be bought or shopping is turned off.
				if(!ProductPurchase.IsBuyable(isDefaultThapsterMode, productId) || !ClientSettings.IsShoppingEnabled)
				{
					buyButton.SetActive(false);
				}
				
				var playMode = PlayRequest.PredictPlayMode(productId);
				
				buyTP.SetPurchase(isDefaultThapsterMode, productId);
				playTP.SetArcade(isDefaultThapsterMode, productId);
				
				string designerName = ProductsTable.Instance.GetLevelDesignerName(TheGame.LevelId, TheGame.Difficulty);
				if(!String.IsNullOrEmpty(designerName))
				{
					levelDesigner.gameObject.SetActive(true);
					levelDesigner.text = Locale.Strings.levelDesigner + " : " + designerName;
				}
			}
			else
			{
				NA.SetActive(true);
				// For example, the text reads "<level name> Mode Not Available".
				NAtext.text = GameModeKeys.GetLevelName(TheGame.Mode, TheGame.Difficulty) + " Mode Not Available";
				score.SetActive(false);
				buyButton.SetActive(false);
				playButton.SetActive(false);
				leaderboard.SetActive(false);
				ModeUI.SetActive(true);
				trophyWindow.gameObject.SetActive(false);
			}
			
		}
		else
		{
			NA.SetActive(true);
			
			// Expired takes priority over the coming-soon texts.
			if (isExpired)
			{
				NAtext.text = "Expired";
			}
			else if (isDefaultThapsterMode)
			{
				NAtext.text = "Coming Soon\non Thapster Mode";
			}
			else
			{
				NAtext.text = Locale.Strings.productComingSoon;
				// The subscribe button appears only for users who are not yet subscribed.
				if (PushNotiSettings.IsUserSubscribed)
				{
					NAText2.text = Locale.Strings.coming_soon_alreadySub_desc;
				}
				else
				{
					NAText2.text = Locale.Strings.coming_soon_desc;
					subButton.gameObject.SetActive(true);
				}
			}
			score.SetActive(false);
			buyButton.SetActive(false);
			playButton.SetActive(false);
			leaderboard.SetActive(false);
			ModeUI.SetActive(false);
			trophyWindow.gameObject.SetActive(false);
		}
	}
}
