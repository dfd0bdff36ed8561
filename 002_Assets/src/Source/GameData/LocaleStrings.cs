/*
 * Holds one set of user-facing text as public string fields on a Unity component, with no methods
 * of its own. Unity serializes each public field, so the values are typed into the component in
 * the Inspector and saved with the scene or prefab that carries it. Other code reads the fields
 * straight off that component instance. Each field's name is also the key its text is saved under,
 * so renaming or deleting a field drops the saved text for it, while reordering fields changes
 * nothing. Fields marked [Multiline] differ only in how the Inspector edits them.
 */
using UnityEngine;

/// <summary>
/// Deriving from MonoBehaviour means an instance lives on a GameObject and is made in the editor or
/// through AddComponent, not with new. Code that wants a string must first get a reference to this
/// component. Every field is public and writable, so a value changed at runtime is seen by every
/// other reader of the same instance.
/// </summary>
public class LocaleStrings : MonoBehaviour {

	/// <summary>
	/// Serialized like the text fields, but nothing in this class checks it against them. It
	/// matches the strings below only if whoever fills in the instance keeps the two in step.
	/// </summary>
	public string languageCode;

	// All
	public string ok;
	public string cancel;
	public string yes;
	public string no;
	public string later;
	public string retry;
	public string update;
	public string info;
	public string quit;
	public string play;
	/// <summary>
	/// day, hour and minute are separate from the vip_day and vip_hour fields further down. Each
	/// one is stored and edited on its own.
	/// </summary>
	public string day;
	public string hour;
	public string minute;
	public string buy;
	public string expired;

	// Connection

	public string connectionError;
	public string patchError;

	// Message Box

	public string share;

	/// <summary>
	/// [Multiline] is the UnityEngine attribute that swaps the Inspector's one-line box for a text
	/// area. It leaves the runtime string as typed, so any line breaks come only from the entered
	/// text. A field without it can still hold breaks if its value is set some other way.
	/// </summary>
	[Multiline]public string	facebookSocialRequest;

	[Multiline]public string	facebookRecommend;

	[Multiline]public string	calibrateRecommend;

	[Multiline]public string	calibrateRecommend2;
	
	[Multiline]public string	wifiRecommend;

	public string homeConnecting;
	public string homeUpdating;

	/// <summary>
	/// These three update messages are independent fields. Nothing here relates them, so a shared
	/// wording change has to be made in each one.
	/// </summary>
	[Multiline] public string applicationHasUpdate;
	[Multiline] public string applicationUpdateSuggest;
	[Multiline] public string applicationUpdateRequire;

	[Multiline] public string applicationNotSupport;

	[Multiline] public string deviceNotEnoughSpace;

	[Multiline] public string supportMessage;

	[Multiline] public string serverUnreachable;
	
	[Multiline] public string forceQuitMessage;

	[Multiline] public string applicationQuit;

	[Multiline] public string	howToPlaySuggest;

	// PlayRequestScreen

	[Multiline] public string	playRequest;

	// Free Limit 

	[Multiline] public string	freeLimitReached;

	[Multiline] public string	freeLimitInform;

	// Song Select Screen
	
	[Multiline] public string	songSelectEmptyAlbum;

	[Multiline] public string	songSelectFSD;
		
	[Multiline] public string	songSelectRequireLike1;

	[Multiline] public string	songSelectRequireLike2;

	[Multiline] public string	songSelectRequireFacebook;

	[Multiline] public string	songSelectRequireReview;
	
	[Multiline] public string	songSearchAMusic;

	/// <summary>
	/// The paging labels are plain strings. Any page numbers shown beside them come from the code
	/// that reads them, since this class formats nothing.
	/// </summary>
	public string	songSelectScreen_first;
	public string	songSelectScreen_previous;
	public string	songSelectScreen_next;
	public string	songSelectScreen_last;
	public string	songSelectScreen_page;

	public string	songSelectScreenSection_comingSoon;
	public string	songSelectScreenSection_newRelease;
	public string	songSelectScreenSection_weeklySale;
	public string	songSelectScreenSection_fsd;
	public string	songSelectScreenSection_fsw;
	public string	songSelectScreenSection_featured;
	public string	songSelectScreenSection_searchResult;
	
	/// <summary>
	/// The lower-case songSelectScreenFilter_ fields here and the SongSelectScreenFilter_ fields
	/// further down differ only in the case of their first letter. C# and Unity's serializer are
	/// case-sensitive, so each such pair is two distinct fields with separately saved text, and
	/// filling in one leaves the other untouched.
	/// </summary>
	public string	songSelectScreenFilter_discover;
	public string	songSelectScreenFilter_explore;
	public string	songSelectScreenFilter_all;
	public string	songSelectScreenFilter_free;
	public string	songSelectScreenFilter_international;
	public string	songSelectScreenFilter_comingSoon;
	public string	songSelectScreenFilter_tc;
	public string	songSelectScreenFilter_topChart;
	public string	songSelectScreenFilter_myAlbum;

	public string	songSelectScreenDiscover_seeMore;

	public string	songSelectScreenProduct_fsw;
	public string	songSelectScreenProduct_weeklySale;

	public string	songSelectScreenTop_shop;
	public string	songSelectScreenTop_themeShop;
	public string	songSelectScreenTop_achievement;
	public string	songSelectScreenTop_mission;
	public string	songSelectScreenTop_options;
	public string	songSelectScreenTop_support;

	// Play Request Screen

	public string	playRequestCancel;

	/// <summary>
	/// The play-request fields are read by name one at a time. Adding an option means declaring a
	/// field and entering its text on the component.
	/// </summary>
	public string	playRequestInfo;

	public string   playRequestFreePlay;

	public string	playRequestUseTP;
	public string	playRequestUseTC;

	/// <summary>
	/// Each shortage message has a _BuyButton partner further down. Message and button text are
	/// saved apart, so a change for one currency means editing two entries.
	/// </summary>
	[Multiline]public string	playRequestNotEnoughTP;
	[Multiline]public string	playRequestNotEnoughTC;
	[Multiline]public string	playRequestNotEnoughTicket;

	[Multiline]public string	playRequestNotEnoughTP_BuyButton;
	[Multiline]public string	playRequestNotEnoughTC_BuyButton;
	[Multiline]public string	playRequestNotEnoughTicket_BuyButton;


	// Product
	public string productPurchased;

	public string productFree;
	public string productFreeToday;
	public string productEvent;
	public string productLimited;

	public string productComingSoon;
	public string productPremium;

	// CurrencyScreen

	[Multiline]public string	buySongConfirm;

	[Multiline]public string	buySongConfirmDiscounting;

	[Multiline]public string	buySongNotEnoughTP;

	[Multiline]public string	buyRequireFacebook;

	public string	buySongOk;

	public string	buySongCancel;

	public string	buySongTry;

	public string	buySongBuyTP;
	
	// Ingame Pause

	public string ingameResume;
	public string ingameRestart;
	public string ingameOptions;
	public string ingameQuit;

	/// <summary>
	/// inGameCancel and inGameQuitConfirm start with "inGame", while their neighbours start with
	/// "ingame". A case-sensitive search for either prefix misses the other set.
	/// </summary>
	public string inGameCancel;
	public string ingameSetDefault;

	[Multiline]public string	inGameQuitConfirm;

	// InGameOptions
	public string ingameOptions_game_speed;
	public string ingameOptions_video_quality;
	public string ingameOptions_lane_transparency;
	public string ingameOptions_audio_offset;
	
	
	/// <summary>
	/// The two expiry warnings are independent multi-line fields. Any order between them exists
	/// only in the code that reads them.
	/// </summary>
	[Multiline] public string	expireWarning1;

	[Multiline] public string	expireWarning2;
	
	
	// Preparation Screen

	public string	PreGameDialog_ItemSuggestion_On;
	public string	PreGameDialog_ItemSuggestion_Owned_Off;
	public string	PreGameDialog_ItemSuggestion_NotOwned_Permanent_Off;
	public string	PreGameDialog_ItemSuggestion_NotOwned_Regular_Off;

	/// <summary>
	/// These pre-game shortage messages sit apart from the playRequestNotEnough and
	/// EasyShopDialog_NotEnough fields. Equal wording must be kept equal by hand.
	/// </summary>
	[Multiline] public string	PreGameDialog_NotEnoughTP;

	[Multiline] public string	PreGameDialog_NotEnoughTC;
	
	[Multiline] public string	PreGameDialog_NotEnoughTP_BuyButton;
	
	[Multiline] public string	PreGameDialog_NotEnoughTC_BuyButton;
	
	public string	PreGameDialog_PermanentItem;
	public string	PreGameDialog_BuySong;
	public string	PreGameDialog_More;
	public string	PreGameDialog_Item;
	public string	PreGameDialog_Theme;
	public string	PreGameDialog_Difficulty;
	public string	PreGameDialog_Speed;
	public string	PreGameDialog_Play;
	public string	PreGameDialog_vip_locked;
	public string	PreGameDialog_level_locked;
	public string	PreGameDialog_level_required;

	public string thapsterModeLevelLimit;


	// Trophy Screen

	public string	TrophyWindow_getRewardLabel;
	public string	TrophyWindow_completedLabel;
	public string	TrophyWindow_rewardLabel;

	
	// Easy Shop Dialog
	
	public string	EasyShopDialog_Description_TPShop;
	public string	EasyShopDialog_Description_TCShop;
	public string	EasyShopDialog_Description_TicketShop;
	public string	EasyShopDialog_Description_ItemShop;
	public string	EasyShopDialog_Description_UpgradeShop;

	public string	EasyShopDialog_Description_SkinShop;

	[Multiline]public string	EasyShopDialog_NotEnoughTP;

	[Multiline]public string	EasyShopDialog_NotEnoughTC;
	
	[Multiline]public string	EasyShopDialog_NotEnoughTP_BuyButton;
	
	[Multiline]public string	EasyShopDialog_NotEnoughTC_BuyButton;

	/// <summary>
	/// The exchange-confirm text is separate from themeShopDialog_ConfirmExchange further down.
	/// Both are saved and edited independently.
	/// </summary>
	public string	EasyShopDialog_ConfirmExchange;
	public string	EasyShopDialog_Upgraded;
	public string	EasyShopDialog_Permanent;
	public string   EasyShopDialog_ThapsterMode;

	[Multiline]public string	EasyShopDialog_BuySuccessMessage;

	public string	EasyShopDialog_Error;
	public string	EasyShopDialog_BestSeller;
	public string	EasyShopDialog_BestPrice;
	public string	EasyShopDialog_Recover;

	// Daily Log In Dialog

	public string	DailyLogInDialog_Description;
	public string	DailyLogInDialog_RewardReceived;
	public string	DailyLogInDialog_ReceivedHeader;
	public string	DailyLogInDialog_TomorrowHeader;
	public string	DailyLogInDialog_ReceiveButton;
	
	/// <summary>
	/// These share a stem with the lower-case songSelectScreenFilter_ fields above, but they are
	/// distinct fields. Only this upper-case set has _Description partners.
	/// </summary>
	public string   SongSelectScreenFilter_All;
	public string   SongSelectScreenFilter_All_Description;

	public string   SongSelectScreenFilter_TMAll;
	public string   SongSelectScreenFilter_TMAll_Description;

	public string   SongSelectScreenFilter_Exclusive;
	public string   SongSelectScreenFilter_Exclusive_Description;

	public string   SongSelectScreenFilter_ComingSoon;
	public string   SongSelectScreenFilter_ComingSoon_Description;

	public string   SongSelectScreenFilter_TMFree;
	public string   SongSelectScreenFilter_TMFree_Description;

	public string   SongSelectScreenFilter_Free;
	public string   SongSelectScreenFilter_Free_Description;

	public string   SongSelectScreenFilter_TC;
	public string   SongSelectScreenFilter_TC_Description;

	public string   SongSelectScreenFilter_TopChart;
	public string   SongSelectScreenFilter_TopChart_Description;

	public string   SongSelectScreenFilter_MyAlbum;
	public string   SongSelectScreenFilter_MyAlbum_Description;

	/// <summary>
	/// The trophy sort and filter labels pair with the trophySetCompareType_ fields further down
	/// only by name. No code here links them.
	/// </summary>
	public string   TrophyScreen_filter_mode;

	public string   TrophyScreen_filter_difficulty;

	public string   TrophyScreen_sort;

	public string   TrophyScreen_summary;

    public string   SongInfoScreen_buy;

	public string   SongInfoScreen_play;

	/// <summary>
	/// PreGameDialog_start and PreGameDialog_buy are separate from PreGameDialog_Play and
	/// PreGameDialog_BuySong above. Every field is saved on its own, so similar-looking pairs do
	/// not share text.
	/// </summary>
	public string   PreGameDialog_start;

	public string   PreGameDialog_buy;

	public string   PreGameDialog_selectItem;

	public string   PreGameDialog_trial;

	public string   PreGameDialog_trialLength;

	/// <summary>
	/// The item descriptions are multi-line, so the Inspector gives them text areas. Other code
	/// must name each item field directly, because this class has no lookup by item.
	/// </summary>
	[Multiline]public string   Item_SpeedX;

	[Multiline]public string   Item_Mirror;

	[Multiline]public string   Item_Sudden;

	[Multiline]public string   Item_Hidden;

	[Multiline]public string   Item_AntiMiss;

	[Multiline]public string   Item_AutoPerfect;

	[Multiline]public string   Item_AutoThapster;

	[Multiline]public string   Item_HpBoost;

	[Multiline]public string   Item_Revive;

	[Multiline]public string   Item_Potion;

	[Multiline]public string   Item_Chip;

	[Multiline]public string   Item_Ticket;

	public string   Item_TriggersAdditionalInfo;

	public string   Item_PermanentSuggestion;

	/// <summary>
	/// The revive and ghost descriptions are distinct from the short revive and ghost labels
	/// further down. Both kinds are read by name.
	/// </summary>
	public string   DeadUI_ReviveDescription;

	public string   DeadUI_GhostDescription;

	public string   profileScreen_MenuAccount;

	public string   profileScreen_MenuSongs;

	public string   profileScreen_MenuFriends;

	public string   profileScreen_MenuHelp;


	/// <summary>
	/// Dialog messages that span several lines carry [Multiline]. The short button labels that
	/// follow do not, and that changes only how the Inspector edits them.
	/// </summary>
	[Multiline]public string   AchievementDialog_tutorialComplete;

	[Multiline]public string   AchievementDialog_allTrophyComplete;

	[Multiline]public string   AchievementDialog_betaUnlocked;

	[Multiline]public string   AchievementDialog_ignoreConfirmMsg;

	public string   AchievementDialog_ignoreConfirmOk;

	public string   AchievementDialog_ignoreConfirmCancel;

	public string   AchievementDialog_willReceive;

	public string   AchievementDialog_notReceiveLater;

	public string   AchievementDialog_notReceivePermanent;

	public string   AchievementDialog_dontShowMeAgain;

	public string   AchievementDialog_loginToGetReward;

	public string   AdAfterEndGameScreen_quit;

	public string   AdAfterEndGameScreen_pleaseWait;

	public string   AdAfterEndGameScreen_thankYou;

	/// <summary>
	/// The confirm-tutorial fields use the prefix BasicGamePlay, while the step fields below use
	/// BasicGameplay. Name searches must allow for that difference in case.
	/// </summary>
	public string   BasicGamePlayConfirmTutorial_start;

	public string   BasicGamePlayConfirmTutorial_skip;

	public string   BasicGamePlayConfirmTutorial_willReceive;

	public string   BasicGamePlayConfirmTutorial_laterInOption;

	[Multiline]public string   BasicGamePlayConfirmTutorial_questionMessageBox;

	public string   BasicGameplayTutorial_preGameDialogExplain;

	/// <summary>
	/// The step fields are independent strings. Their letter and number suffixes impose no order,
	/// and nothing in this class iterates them, so any step sequence lives in the code that reads
	/// them by name.
	/// </summary>
	[Multiline]public string   BasicGameplayTutorial_StepA1_1;

	public string   BasicGameplayTutorial_StepA1_2;

	public string   BasicGameplayTutorial_StepA1_3;

	public string   BasicGameplayTutorial_StepA1_4;

	[Multiline]public string   BasicGameplayTutorial_StepA2;

	[Multiline]public string   BasicGameplayTutorial_StepA3;

	[Multiline]public string   BasicGameplayTutorial_StepB1_1;

	public string   BasicGameplayTutorial_StepB1_2;

	[Multiline]public string   BasicGameplayTutorial_StepB1_3;

	public string   BasicGameplayTutorial_StepB1_4;

	[Multiline]public string   BasicGameplayTutorial_StepB1_5;

	public string   BasicGameplayTutorial_StepB2;

	[Multiline]public string   BasicGameplayTutorial_StepC1_1;

	public string   BasicGameplayTutorial_StepC1_2;

	[Multiline]public string   BasicGameplayTutorial_StepC1_3;

	public string   BasicGameplayTutorial_StepC1_4;

	public string   BasicGameplayTutorial_StepC1_5;

	public string   BasicGameplayTutorial_StepC2;

	[Multiline]public string   BasicGameplayTutorial_StepD1_1;

	public string   BasicGameplayTutorial_StepD1_2;

	public string   BasicGameplayTutorial_StepD1_3;

	public string   BasicGameplayTutorial_StepD1_4;

	public string   BasicGameplayTutorial_StepD1_5;

	[Multiline]public string   BasicGameplayTutorial_StepD2;
	

	/// <summary>
	/// messageBox and messageBox2 are two separate fields. Reordering or merging them means
	/// changing both the entries and the code that names them.
	/// </summary>
	[Multiline]public string   BuySongTutorial_introduction;

	public string   BuySongTutorial_buyArrow;

	[Multiline]public string   BuySongTutorial_messageBox;

	[Multiline]public string   BuySongTutorial_messageBox2;
	

	[Multiline]public string   MainMenuTutorial_startButton;

	[Multiline]public string   MainMenuTutorial_modeExplain;

	public string   MainMenuTutorial_standardModeExplain;

	[Multiline]public string   MainMenuTutorial_thapsterModeExplain;

	[Multiline]public string   MainMenuTutorial_selectStandardMode;

	public string   MainMenuTutorial_difficultyExplain;

	[Multiline]public string   MainMenuTutorial_selectBasicDifficulty;

	[Multiline]public string   PreGameDialogTutorial_preGameDialogExplain;

	public string   PreGameDialogTutorial_itemWindowExplain_1;

	[Multiline]public string   PreGameDialogTutorial_itemWindowExplain_2;

	[Multiline]public string   PreGameDialogTutorial_descriptionWindowExplain;

	[Multiline]public string   PreGameDialogTutorial_trophyWindowExplain;

	[Multiline]public string   PreGameDialogTutorial_prepareStartGameExplain;

	[Multiline]public string   PreGameDialogTutorial_thankYou;

	/// <summary>
	/// As with the gameplay tutorial, the numbered filter-explain fields are separate strings. The
	/// numbers order nothing unless the reading code uses them that way.
	/// </summary>
	[Multiline]public string   SongSelectTutorial_songSelectScreenExplain;

	public string   SongSelectTutorial_filtersExplain;

	public string   SongSelectTutorial_individualFilterExplain_1;

	[Multiline]public string   SongSelectTutorial_individualFilterExplain_2;

	public string   SongSelectTutorial_individualFilterExplain_3;

	[Multiline]public string   SongSelectTutorial_individualFilterExplain_4;

	public string   SongSelectTutorial_individualFilterExplain_5;

	public string   SongSelectTutorial_individualFilterExplain_6;

	[Multiline]public string   SongSelectTutorial_individualFilterExplain_7;

	public string   SongSelectTutorial_individualFilterExplain_8;

	public string   SongSelectTutorial_selectFreeFilter;

	public string   SongSelectTutorial_selectSongExplain;

	[Multiline]public string   SongSelectTutorial_songPageExplain;

	public string   SongSelectTutorial_searchSongExplain;

	[Multiline]public string   SongSelectTutorial_profileExplain;

	[Multiline]public string   SongSelectTutorial_currencyExplain;

	[Multiline]public string   SongSelectTutorial_preparePickSongExplain;

	public string   SongSelectTutorial_pickASong;

	/// <summary>
	/// GamePlayScreen_trialMode and gameplayTrial further down are separate entries, even though
	/// their names are close.
	/// </summary>
	public string   GamePlayScreen_getReward;

	public string   GamePlayScreen_trialMode;

	/// <summary>
	/// RandomReward_respin here and random_reward_respin further down differ in style and case.
	/// They are two independently saved fields.
	/// </summary>
	public string   RandomReward_respin;

	public string   RandomReward_done;

	public string   RandomReward_accept;

	public string   TrialEndDialog_Quit;

	public string   TrialEndDialog_TopMessage;

	public string   TrialEndDialog_BuySongButton;

	public string   TrialEndDialog_BuyTicketButton;

	public string   TrialEndDialog_BuyBenefit;

	public string   TrialEndDialog_TicketBenefit;

	

	public string   CreditScreen_Facebook;

	/// <summary>
	/// Platform variants are kept as separate iOS and Android fields, as are thisWillOpenAppStore
	/// and thisWillOpenPlayStore further down. This class does no platform selection, so the reader
	/// picks one.
	/// </summary>
	public string   CreditScreen_Review_iOS;

	public string   CreditScreen_Review_Android;

	[Multiline]public string   CreditScreen_Thankyou;

	public string   OptionsScreen_DefaultTheme;

	public string   OptionsScreen_DefaultTheme_Description;

	public string   OptionsScreen_LowGraphics;

	public string   OptionsScreen_LowGraphics_Description;

	public string   OptionsScreen_AudioEffect;

	public string   OptionsScreen_AudioEffect_Description;

	public string   OptionsScreen_Calibrate;

	public string   OptionsScreen_Calibrate_Description;

	public string   OptionsScreen_Serial;

	public string   OptionsScreen_Serial_Description;

	public string   OptionsScreen_Tutorial;

	public string   OptionsScreen_Tutorial_Description;

	/// <summary>
	/// OptionsScreen_ClearCache, optionScreen_clearCache and setting_clear_cache are three distinct
	/// fields. Editing the text of one does not change the others.
	/// </summary>
	public string   OptionsScreen_ClearCache;

	

	/// <summary>
	/// The incentive-ad fields here are separate from the incentAd_ group further down. The
	/// prefixes differ in case and are saved under different keys.
	/// </summary>
	public string   IncentAdButton;

	[Multiline]public string   IncentAdReward_notFinish;

	public string   IncentAdReward_notFinishButton;

	public string   IncentAdReward_receiveHeader;

	public string   IncentAdReward_receiveButton;

	
	
	

	/// <summary>
	/// Home screen labels are plain strings. HomeScreen_thapster and HomeScreen_thapsterColored are
	/// independent, and any styling difference between them is only in the text entered.
	/// </summary>
	public string   HomeScreen_selectLevel;

	public string   HomeScreen_selectMode;

	public string   HomeScreen_allRightsReserved;

	public string   HomeScreen_basic;

	public string   HomeScreen_normal;

	public string   HomeScreen_expert;

	public string   HomeScreen_basicCaption;

	public string   HomeScreen_normalCaption;

	public string   HomeScreen_expertCaption;

	public string   HomeScreen_standard;

	public string   HomeScreen_thapster;

	public string   HomeScreen_thapsterColored;

	public string   HomeScreen_mode;

	public string   HomeScreen_shop;

	public string   HomeScreen_profile;

	public string   HomeScreen_credits;

	public string   HomeScreen_setting;

	public string   HomeScreen_connect;

	/// <summary>
	/// Leaderboard labels are separate from FacebookLeaderboardFriends and
	/// profileScreen_friendsRanking further down. Changing one wording does not update the others.
	/// </summary>
	public string   Leaderboard_global;

	public string   Leaderboard_friends;

	public string   Leaderboard_yourRank;

	public string   Leaderboard_top;

	public string   Leaderboard_playForRecord;

	public string   Leaderboard_noRecord;

	public string   Leaderboard_friendsRanking;

	public string   Leaderboard_inviteFriendToPlay;

	public string   Leaderboard_inviteMoreFriends;

	public string   Leaderboard_updating;

	public string   Leaderboard_unableToLoadLeaderboard;

	public string   Leaderboard_unableToLoadFriendsList;

	public string   SongInfoScreen_bestRank;

	public string   SongInfoScreen_bestScore;

	public string   SongInfoScreen_bestCombo;

	public string   SongInfoScreen_bestPerfect;

	public string   noFacebookPermission;

	/// <summary>
	/// Several entries come as a base field plus _msg or _code variants. Each is saved on its own,
	/// and this class gives the suffix no meaning.
	/// </summary>
	public string   connectionFailed;

	public string   connectionFailed_msg;

	public string   serverError;

	public string   unableToGetReward;

	public string   confirm;

	public string   error;

	public string   success;

	public string   clientError;

	public string   unableToInitIAPPurchase;

	public string   warning;

	public string   previousPurchaseNotComplete;

	public string   purchaseError;

	public string   purchaseError_msg;

	public string   recover;

	public string   recovered;

	public string   obtained;

	public string   redeem;

	public string   restoreIAPError_msg;

	public string   noTransactionToRecover;

	public string   noItemToRecover;

	public string   recoverCompleted;

	public string   notEnoughName;

	public string   notEnoughName_buy;

	public string   giveUsReview;

	public string   thisWillOpenAppStore;

	public string   thisWillOpenPlayStore;

	public string   pause;

	public string   gamePaused;

	public string   gamePaused_AreYouReady;

	/// <summary>
	/// Multi-line because the message may need several lines. It is still one string, and splitting
	/// it into separate fields would drop the saved text.
	/// </summary>
	[Multiline]public string   unableToSubmitScoreHacked;

	public string   serverError_unableToSubmitScore;

	public string   Facebook;

	public string   applicationUpdate;

	/// <summary>
	/// The _code messages are stored as plain text. Any code value shown with them has to be
	/// combined by the reading code, since nothing here formats.
	/// </summary>
	public string   serverError_msg_code;

	public string   serverDown_code;

	public string   connectionFailed_code;

	public string   confirmQuit;

	public string   howToPlay;

	public string   clearCachesMsg;

	public string   unableToLoadLevel;

	[Multiline]public string   unableToLoadLevel_msg;

	public string   betaLocked;

	[Multiline]public string   betaLocked_msg;

	public string   unableToStart;

	public string   unableToDownloadLevel;

	public string   serverError_FacebookSignIn;

	public string   facebookRequiredSerial;

	public string   facebookRequiredSerial_msg;

	public string   serialNumber;

	[Multiline]public string   serialNumber_msg;

	public string   unableToLoadProductList;

	public string   productListing;

	public string   unableToFindProduct;

	public string   unableToBuySong;

	public string   unableToStartGame;

	public string   songRemovedFromGame;

	public string   notEnoughTicket;

	public string   touchScreen;

	public string   server;

	public string   pendingPurchase;

	public string   pendingPurchase_msg;

	public string   incompletedRedeemWarning_msg;

	[Multiline]public string   redeemCallback_msg;

	/// <summary>
	/// The iPhone and Android comment fields that follow are separate platform variants. As
	/// elsewhere, choosing between them happens outside this class.
	/// </summary>
	[Multiline]public string   visiFacebookFanPage;

	public string   visiFacebookFanPage_commentiPhone;

	public string   visiFacebookFanPage_commentAndroid;

	public string   iTunes;

	public string   iTunes_msg;

	public string   purchaseCompleted;

	public string   YouTube;

	public string   YouTube_msg;

	public string   askLike_like;

	public string   askLike_Thapster;

	public string   unableToLoadPlayList;

	public string   internetProblem;

	public string   internetProblem_msg;

	public string   watchMusicVideo;

	public string   news;

	public string   shareOnFacebook;

	public string   comboBonus;

	public string   transparency;

	public string   touchDelay;

	public string   doNotShowThisAgain;

	public string   serial;

	public string   status;

	public string   getSerialNumber;

	public string   submit;

	public string   pleaseWait;

	public string   sendInvitations;

	public string   downloadOnITune;

	public string   unlockAtLevel;

	public string   achievementSuccess;

	public string   FacebookSignOut;

	public string   FacebookEnableSocial;

	/// <summary>
	/// audioOffset, audioMs and ingameOptions_audio_offset are three separate fields. Each gets its
	/// text from the component independently.
	/// </summary>
	public string   audioOffset;

	public string   back;

	public string   dailyLogIn;

	public string   receivedDailyLogin_msg;

	public string   exp;

	public string   FacebookSignIn;

	public string   FacebookLeaderboardFriends;

	public string   revive;

	public string   ghost;

	public string   gameplayBestScore;

	public string   gameplayTrial;

	public string   homeScreenCredits;

	public string   homeScreenOptions;

	public string   loading;

	/// <summary>
	/// The trophy_ labels and the trophySetCompareType_ labels below cover overlapping ideas but
	/// are separate entries, edited one by one.
	/// </summary>
	public string   trophy_clear;

	public string   trophy_allCombo;

	public string   trophy_allPerfect;

	public string   trophy_allThapster;

	public string   trophySetCompareType_none;

	public string   trophySetCompareType_name;

	public string   trophySetCompareType_allCombo;

	public string   trophySetCompareType_allPerfect;

	public string   trophySetCompareType_allThapster;

	public string   trophySetCompareType_rank;

	public string   trophySetCompareType_recent;

	public string   HomeScreen_all;

	public string   HomeScreen_bestThapsterColor;

	public string   moreOptionNext;

	public string   profileLevel;

	public string   profileScreen_friends;

	public string   profileScreen_torphies;

	public string   profileScreen_invite;

	public string   profileScreen_log_out;

	public string   profileScreen_log_in;

	public string   profileScreen_require_fb_log_in;

	public string   singlePlayerMode;

	public string   tp_free;

	public string   levelDesigner;

	public string   standardMode;

	public string   thapsterdMode;

	public string   audioMs;

	public string   audioEffects;

	/// <summary>
	/// The summary labels are single words or short phrases. Scores and counts shown next to them
	/// come from elsewhere.
	/// </summary>
	public string   summary_finalScore;

	public string   summary_perfect;

	public string   summary_great;

	public string   summary_cool;

	public string   summary_bad;

	public string   summary_miss;

	public string   summary_done;

	public string   summary_play_again;

	/// <summary>
	/// Each loading-screen state has its own field. loading_screen_now_loading and loading further
	/// down are independent of this group.
	/// </summary>
	public string   loadingScreen_init;

	public string   loadingScreen_wait;

	public string   loadingScreen_unableToStart;

	public string   loadingScreen_downloading;

	public string   loadingScreen_loading;

	public string   loadingScreen_retrying;

	public string   loadingScreen_starting;

	public string   shop_tpShop;

	public string   shop_tcShop;

	public string   shop_ticketShop;

	public string   shop_upgradeShop;

	public string   shop_itemShop;

	public string   shop_skinShop;

	public string   shopHeader_tp;

	public string   shopHeader_tc;

	public string   shopHeader_ticket;

	public string   shopHeader_item;

	public string   shopHeader_skin;

	public string   shopHeader_upgrade;

	public string   profileScreen_friendsRanking;

	public string   FacebookInviteMoreFriends;

	public string   FacebookReLogIn;

	public string   recovering;

	public string   tutorial;

	public string   calibrate_start;

	public string   calibrate_manual;

	public string   or;

	public string   calibrate_finish;

	public string   calibrate_2Desc;

	public string   touchCalibrationText;

	public string   touchCalibration_tapText;

	public string   touchCalibration_descText;

	public string   reset;

	public string   audioCalibration;

	public string   support_submitRequest;

	public string   support_myRequest;

	public string   support_helpCenter;

	public string   optionScreen_changeCountry;

	public string   optionScreen_changeCountryDesc;

	/// <summary>
	/// language is an ordinary text field, distinct from languageCode at the top of the class.
	/// Setting one never changes the other.
	/// </summary>
	public string   language;

	public string   optionScreen_clearCache;

	public string   region_selectCountry;

	public string   region_selectAnother;

	public string   shop_vip;

	public string   shopHeader_vip;

	/// <summary>
	/// Singular and plural forms are separate fields. Picking between them by a count is left to
	/// the reading code, since this class holds no logic.
	/// </summary>
	public string   vip_day;

	public string   vip_days;

	public string   vip_hour;

	public string   vip_hours;

	public string   optionScreen_restartApplication;

	[Multiline]public string   failedToLogInGPGS;

	public string   optionScreen_selectYourLanguage;

	public string   TPs;

	public string   TCs;

	public string   loginRequired;

	public string   loginBeforeRedeemVIP;

	public string   ThapsterVIP;

	public string   hiDefVIP;

	public string   exclusiveContentsVIP;

	public string   premiumSongVIP;

	/// <summary>
	/// Benefit headings and their lines, including the _info variants for VIP, are saved
	/// separately. Adding a benefit means declaring and filling new fields.
	/// </summary>
	public string   freeUserBenefit;

	public string   freeUserBenefit_song;

	public string   freeUserBenefit_streaming;

	public string   freeUserBenefit_leaderboard;

	public string   VIPBenefit;

	public string   VIPBenefit_noAds;

	public string   VIPBenefit_hiDef;

	public string   VIPBenefit_exclusiveContents;

	public string   VIPBenefit_server;

	public string   VIPBenefit_noAds_info;

	public string   VIPBenefit_hiDef_info;

	public string   VIPBenefit_exclusiveContents_info;

	public string   VIPBenefit_server_info;

	public string   getFreeVIP;

	public string   quality;

	public string   HomeScreen_welcome;

	[Multiline]public string   warning_streamingVideo;

	public string   nonWifi;

	public string   nonWifi_desc;

	public string   free;

	public string   themeShopHeader;

	/// <summary>
	/// Each theme category has a label field and a _desc field. A new category needs both, plus
	/// text entered on the component.
	/// </summary>
	public string   theme_rarity_all;

	public string   theme_category_all;

	public string   theme_category_all_desc;

	public string   theme_category_newRelease;

	public string   theme_category_newRelease_desc;

	public string   theme_category_shop;

	public string   theme_category_shop_desc;

	public string   theme_category_VIPOnly;

	public string   theme_category_VIPOnly_desc;

	public string   theme_category_Free;

	public string   theme_category_Free_desc;

	public string   theme_category_event;

	public string   theme_category_event_desc;

	public string   theme_category_owned;

	public string   theme_category_owned_desc;

	public string   theme_category_favorite;

	public string   theme_category_favorite_desc;

	public string   theme_favorite;

	public string   incentAd_availableIn;

	public string   incentAd_noAd;

	public string   incentAd_featureAvailableIn;

	public string   incentAd_freeVip;

	public string   incentAd_pleaseWatch;

	/// <summary>
	/// The four rarity labels are independent strings. Nothing here maps them to rarity values;
	/// that link lives in the reading code.
	/// </summary>
	public string   rareLocale_common;

	public string   rareLocale_rare;

	public string   rareLocale_epic;

	public string   rareLocale_legendary;

	[Multiline]public string   preGameDialog_chooseTheme;

	public string   theme_buySkin;

	public string   themeAlreadyInInventory;

	public string   theme_setAsFavoriteTheme;

	public string   themeShopDialog_ConfirmExchange;

	public string   themeShopDialog_CurrencyNotEnough;

	/// <summary>
	/// Multi-line for the Inspector only. Any limit the message mentions is not enforced anywhere
	/// in this class.
	/// </summary>
	[Multiline]public string   favoriteThemeMax;

	public string   resetThemeInventory;

	public string   theme_ability;

	public string   theme_ability_desc;

	public string   noti_subscribe;

	public string   noti_subscribe_desc;

	public string   noti_subscribe_thankyou;

	public string   noti_subscribe_thankyou_desc;

	public string   vip_noAds;

	public string   vipInfo_vip;

	public string   vipInfo_regular;

	/// <summary>
	/// The two coming-soon messages are separate. Which one is shown for a subscribed user is
	/// decided outside this class.
	/// </summary>
	[Multiline]public string   coming_soon_desc;

	[Multiline]public string   coming_soon_alreadySub_desc;

	public string   search_noResult;

	public string   free_with_color;

	public string   requireTargeting_topic;

	[Multiline]public string   requireTargeting_message;

	public string   requireTargeting_ok;

	public string   HomeScreen_classic;

	public string   HomeScreen_youtube;

	public string   ThemeShop_LockTheme_topic;

	public string   ThemeShop_LockTheme_description;

	public string   locked_song_dialog_title;

	[Multiline]public string   locked_song_dialog_descrition;

	public string   unlock_song_dialog_title;

	[Multiline]public string   unlock_song_dialog_description;

	public string   songSelectScreenTop_songRequest;

	public string   SongRequest_title;

	public string   SongRequest_search;

	public string   SongRequest_searching;

	public string   SongRequest_searchNoResult;

	public string   SongRequest_vote;

	public string   SongRequest_voting;

	public string   SongRequest_votedAlready;

	public string   SongRequest_voteTop;

	public string   ShareScreenshot_title;

	public string   ShareScreenshot_description;

	/// <summary>
	/// Stored as plain text. Whether it holds a spot for a day number depends on the entered value
	/// and on the code that formats it.
	/// </summary>
	public string   DailyLogin_dayWithNumber;

	public string   LocalNoti_dailyLoginDefault;

	public string   LocalNoti_dailyLoginNext;

	public string   shopHeader_egg;

	public string   shop_egg;

	public string   EasyShopDialog_Description_EggShop;

	public string   shopHeader_stardust;

	public string   shop_stardust;

	public string   EasyShopDialog_Description_StardustShop;

	public string   shopHeader_guardianGacha;

	public string   shop_guardianGacha;

	public string   EasyShopDialog_Description_GuardianGachaShop;

	public string   songSelectScreenTop_guardian;

	/// <summary>
	/// The guardian dialog fields come in header and message pairs, each pair saved as two entries.
	/// Header and body wording are edited apart.
	/// </summary>
	public string   GuardianDialog_summon;

	public string   GuardianDialog_summonInviteMessage;

	public string   GuardianDialog_getEgg;

	public string   GuardianDialog_getEggInviteMessage;

	public string   GuardianDialog_exclusive;

	public string   GuardianDialog_exclusiveGuardiansMessage;

	public string   GuardianDialog_selectBand;

	public string   GuardianDialog_bandRequired;

	public string   GuardianDialog_buyStation_header;

	public string   GuardianDialog_buyStation_message_normal;

	public string   GuardianDialog_buyStation_message_fragment_notenough;

	public string   GuardianDialog_buyStation_message_fragment_enough;

	public string   GuardianDialog_release;

	public string   GuardianDialog_release_header;

	public string   GuardianDialog_release_message;

	public string   GuardianDialog_releaseSuccess_header;

	public string   GuardianDialog_releaseSuccess_message;

	public string   GuardianDialog_evolve;

	public string   GuardianDialog_evolve_header;

	public string   GuardianDialog_evolve_message_dust;

	public string   GuardianDialog_evolve_message_level;

	public string   GuardianDialog_cancel;

	public string   GuardianDialog_select;

	public string   GuardianDialog_guardian_header;

	public string   GuardianDialog_guardian_dupplicateSlot;

	public string   GuardianDialog_egg_header;

	public string   GuardianDialog_egg_alertMinRare;

	public string   GuardianDialog_freeVIP;

	public string   GuardianDialog_remove;

	public string   GuardianDialog_change;

	public string   GuardianDialog_bandPieces;

	public string   PreGameDialog_bandSetup;

	public string   PreGameDialog_itemSummary;

	public string   PreGameDialog_itemClear;

	public string   PreGameDialog_itemOption;

	public string   PostGameDialog_rateNotes;

	public string   PostGameDialog_next;

	public string   region_not_available;

	public string   restart_now;

	public string   select_song_to_play;

	public string   themeinfo_screenshot;

	public string   themeinfo_ability;

	public string   setting_game_sound;

	public string   setting_music;

	public string   setting_sfx_on_miss;

	public string   setting_low_spec_mode;

	public string   setting_display_network_alert;

	public string   setting_default_theme;

	public string   setting_tutorial;

	public string   setting_clear_cache;

	public string   setting_restore_default;

	/// <summary>
	/// search_song_not_found, search_noResult and SongRequest_searchNoResult are three independent
	/// entries. A wording change in one does not reach the others.
	/// </summary>
	public string   search_song_placeholder;

	public string   search_song_not_found;

	public string   trophy_reward_view_detail;

	public string   trophy_reward_claim;

	public string   loading_screen_now_loading;

	/// <summary>
	/// random_reward_respin here and RandomReward_respin above are separate fields under different
	/// keys. Each needs its own text.
	/// </summary>
	public string   random_reward_respin;

	public string   random_reward_claim;

	public string   random_reward_x2;

	public string   random_reward_next;

	public string   tutorial_complete_reward;

	public string   tutorial_complete_description;

	public string   level_summary_your_score;

	public string   level_summary_ranking;

	/// <summary>
	/// The daily_log_in_ fields add to the other daily log-in groups rather than replacing them.
	/// All of them stay separate entries.
	/// </summary>
	public string   daily_log_in_reward;

	public string   daily_log_in_detail;

	public string   daily_log_in_ok;

	/// <summary>
	/// Eleven numbered fields, fixed by these declarations. This class offers no indexed access, so
	/// code must name each one, and adding a twelfth means a new field plus text on every instance.
	/// </summary>
	[Multiline]public string   tutorial_msg_1;

	[Multiline]public string   tutorial_msg_2;

	[Multiline]public string   tutorial_msg_3;

	[Multiline]public string   tutorial_msg_4;

	[Multiline]public string   tutorial_msg_5;

	[Multiline]public string   tutorial_msg_6;

	[Multiline]public string   tutorial_msg_7;

	[Multiline]public string   tutorial_msg_8;

	[Multiline]public string   tutorial_msg_9;

	[Multiline]public string   tutorial_msg_10;

	[Multiline]public string   tutorial_msg_11;

	/// <summary>
	/// The three streaming-recovery messages are separate. Any sequence of retry, reconnect and
	/// resume lives in the code that reads them.
	/// </summary>
	public string   inGameStreamingRecovery_Retry_Message;

	public string   inGameStreamingRecovery_Reconnecting_Message;

	public string   inGameStreamingRecovery_Resume_Message;

	public string   newAchievement_thanks;

	/// <summary>
	/// The newShop_ labels sit beside the older shop_ and shopHeader_ fields, not in place of them.
	/// Both sets keep their own saved text.
	/// </summary>
	public string   newShop_purchase;

	public string   newShop_shop;

	public string   newShop_set;

	public string   newShop_total;

	public string   newShop_confirmPurchase;

	public string   newShop_vipBenefitTopic;

	public string   newShop_itemBenefitTopic;

	/// <summary>
	/// The tutorial_songselect_ and tutorial_pregame_ hints are independent of the older
	/// SongSelectTutorial_ and PreGameDialogTutorial_ fields, and each is edited on its own.
	/// </summary>
	public string   tutorial_songselect_daily_login;

	public string   tutorial_songselect_profile;

	public string   tutorial_songselect_search_song;

	public string   tutorial_songselect_setting;

	public string   tutorial_songselect_shop;

	public string   tutorial_songselect_change_view;

	public string   tutorial_pregame_video_quality;

	public string   tutorial_pregame_switch_item_theme;

	public string   tutorial_pregame_difficulty;

	public string   tutorial_pregame_gameplay_speed;

	public string   tutorial_shop_get_free_vip;

	/// <summary>
	/// New entries are added as declarations like this one. Existing components in scenes or
	/// prefabs carry no text for a new field until it is entered on each one.
	/// </summary>
	public string   setting_apply;
}
