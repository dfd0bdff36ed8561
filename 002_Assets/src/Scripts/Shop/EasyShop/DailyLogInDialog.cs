/*
 * Runs the seven-day daily login popup. It checks in with the server or shows a cached record,
 * animates a gauge needle up to the number of check-ins, then reveals the reward just earned. The
 * static CheckIn and Show go through _Instantiate, which allows one dialog at a time and decides
 * whether a check-in is due. Start takes the server path or the cache path, and both end in
 * OnRecordReceived, which sets the animation that Update plays.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

public class DailyLogInDialog : MonoBehaviour
{
	public GameObject rootForegroundUI;
	public GameObject rootGetItemUI;
	public CurrencySprite getItemCurrency;
	public UILabel getItemAmountLabel;
	public UILabel getItemNameLabel;
	public UILabel getItemNameDescription;
	public UILabel padScoreLabel;
	public GameObject fillJoint;
	public UITexture needleSprite;
	public DailyLogInUI_Date date_prefab;
	public UIGrid dateGrid;
	private DailyLogInUI_Date[] datesUI;
	public DailyLoginRewardUI reward_prefab;
	public GameObject rewardsCollection;
	public UILabel rewardReceivedMessage;
	private DailyLoginRewardUI[] rewardsUI;
	public UILabel description;
	public AudioClip sfx_needle;
	public AudioClip sfx_reward;
	public AudioClip sfx_accept;
	private System.Action onClosed;
	private bool doCheckIn;
	private bool closeIfAlreadyCheckedInToday;
	private float animateSpeed = 5;
	private float animateDelay = 0.5f;
	private float currentAnimateScore = 1;
	
	
	public UILabel dailyLogIn;
	public UILabel dailyLogInReceive;
	public UILabel receivedDailyLogInReward;
	
	
	private void Awake()
	{
		description.text = Locale.Strings.DailyLogInDialog_Description;
		
		// Seven date widgets and seven reward widgets are cloned up front, and later code indexes
		// both arrays by slot 0 to 6.
		datesUI = new DailyLogInUI_Date[7];
		rewardsUI = new DailyLoginRewardUI[7];
		for (int i = 0; i < 7; ++i)
		{
			// Clone date ui widget
			datesUI[i] = Instantiate(date_prefab) as DailyLogInUI_Date;
			datesUI[i].gameObject.transform.parent = dateGrid.transform;
			datesUI[i].gameObject.transform.localPosition = Vector3.zero;
			datesUI[i].gameObject.transform.localScale = Vector3.one;
			
			// Clone reward ui widget
			rewardsUI[i] = Instantiate(reward_prefab) as DailyLoginRewardUI;
			rewardsUI[i].gameObject.transform.parent = rewardsCollection.transform;
			rewardsUI[i].gameObject.transform.localPosition = Vector3.zero;
			rewardsUI[i].gameObject.transform.localScale = Vector3.one;
		}
		dateGrid.Reposition();

		rootGetItemUI.SetActive(false);
		rootForegroundUI.SetActive(false);
	}
	
	private void UpdateScoreUI(float score)
	{
		int floor = Mathf.FloorToInt(score);
		int ceil = Mathf.CeilToInt(score);

		if(record != null)
		{
			// Update UI
			int floorCount = 0;
			// This marks the date of each checked-in slot and stops after floor marks, so the
			// checks appear one by one as the needle passes them; marks are never cleared here.
			for(int i=0; i<7; i++)
			{
				DailyLoginCheckInMeta chk = record.GetCheckInMeta(i);
				if(chk.account_isCheckedIn)
				{
					datesUI[chk.account_checkInDateIndex].SetCheckOn();

					floorCount++;
					if(floorCount == floor)
						break;
				}
			}
		}

		padScoreLabel.text = floor.ToString();
		// 25.714285 is 180/7, so seven steps span 180 degrees. The fill turns in whole steps,
		// while the needle follows the fractional score offset by half a step. For score 3, the
		// fill is at 102.86° and the needle at 25.71°.
		fillJoint.transform.localRotation = Quaternion.Euler(0, 0, 180 - floor * 25.714285f);
		needleSprite.transform.localRotation = Quaternion.Euler(0, 0, 90 - score * 25.714285f + 12.857142f);
	}
	
	private void OnDestroy()
	{
		// This pairs with the Register in Start, so a destroyed dialog no longer handles the
		// hardware back button.
		HardwareBack.Unregister(Close);
	}
	
	private void CloseCall()
	{
		Close();
	}

	// This is for direct accept call from button
	private void AcceptCall()
	{
		GlobalManager.PlaySFX(sfx_accept);
		rootGetItemUI.gameObject.SetActive(false);
		rootForegroundUI.gameObject.SetActive(true);

		PlayerBar.TryUpdate(true);
		CurrencyWidget.SyncAllWidgets();
		CurrencyAmount.SyncAllWidgets();
    }
	
	private void ShowGetItem()
	{
		GlobalManager.PlaySFX(sfx_reward);

		// Shows the record's recent check-in and sends analytics by reward kind. VIP shows a time
		// string, and every other kind shows "x" and the count.
		DailyLoginCheckInMeta receivedCheckIn = record.GetRecentCheckIn();

		getItemCurrency.Set(receivedCheckIn.conversionAttribute);

		long analyticsAmount = receivedCheckIn.value;
		if (receivedCheckIn.conversionAttribute.conversionKey == ConversionKey.VIP)
		{
			getItemAmountLabel.text = "+" + VIPHelper.ToVIPTimeString(receivedCheckIn.value);
			MeldaniaAnalyticsTagManager.TrackEventDailyLoginRewardVIP(analyticsAmount);
		}
		else if (receivedCheckIn.conversionAttribute.conversionKey == ConversionKey.Theme)
		{
			getItemAmountLabel.text = "x " + receivedCheckIn.value.ToString();
		}
		else
		{
			getItemAmountLabel.text = "x " + receivedCheckIn.value.ToString();
			if (receivedCheckIn.conversionAttribute.conversionKey == ConversionKey.ThapCoin) MeldaniaAnalyticsTagManager.TrackEventDailyLoginRewardCoin(analyticsAmount);
			else if (receivedCheckIn.conversionAttribute.conversionKey == ConversionKey.ThapPoint) MeldaniaAnalyticsTagManager.TrackEventDailyLoginRewardGem(analyticsAmount);
			else if (receivedCheckIn.conversionAttribute.conversionKey == ConversionKey.TmTicket) { /*tmticket is not tracked*/ }
			else if (receivedCheckIn.conversionAttribute.conversionKey == ConversionKey.TF) MeldaniaAnalyticsTagManager.TrackEventDailyLoginRewardThemeFragment(ProductsTable.Instance.GetDisplayName(receivedCheckIn.conversionAttribute.productId), analyticsAmount);
			else if (receivedCheckIn.conversionAttribute.conversionKey == ConversionKey.Egg) MeldaniaAnalyticsTagManager.TrackEventEgg("daily login reward", GuardianEgg.Get((int)receivedCheckIn.conversionAttribute.triggers.Value).Name, analyticsAmount);
			else { /*other values are not tracked*/ }
		}
		getItemNameLabel.text = CurrencyHelper.GetDisplayName(receivedCheckIn.conversionAttribute);
		getItemNameDescription.text = CurrencyHelper.GetDescription(receivedCheckIn.conversionAttribute);

		rewardReceivedMessage.text = Locale.Strings.DailyLogInDialog_RewardReceived;

		rootGetItemUI.gameObject.SetActive(true);
		rootForegroundUI.gameObject.SetActive(false);
    }

	private void ResetChildrenTweens(GameObject gameObject)
	{
		var children = gameObject.GetComponentsInChildren<UITweener>(true);
		foreach (UITweener child in children)
		{
			child.Reset();
			child.enabled = true;
		}
	}
	
	private int targetAnimateScore;

	private void OnRecordReceived(DailyLogInRecord record)
	{
		// This branch is reached through CheckIn when no new check-in happened, and the dialog
		// closes without showing.
		if(!record.isJustCheckedIn && closeIfAlreadyCheckedInToday)
		{
			// Close popup -- doesn't need to animate any scores
			Close();
			return;
		}

		// Set up UI
		rootForegroundUI.SetActive(true);

		this.record = record;
		int checkInMetasCount = record.CountCheckIns();
		
		targetAnimateScore = checkInMetasCount;
		// A fresh check-in starts the needle one step below the total and moves it slowly, so only
		// the new step animates; otherwise the needle sweeps from zero. With 4 check-ins, a fresh
		// check-in moves 3 to 4.1 in 0.55 s at 2 units per second, while a display moves 0 to 4.1
		// in 0.41 s at 10 units per second.
		if(doCheckIn && record.isJustCheckedIn)
		{
			currentAnimateScore = checkInMetasCount - 1;
			UpdateScoreUI(currentAnimateScore);
			animateSpeed = 2f;
			animateDelay = 0.5f;

			GlobalManager.PlaySFX(sfx_needle);
		}
		else
		{
			currentAnimateScore = 0;
			animateSpeed = 10f;
			animateDelay = 0.15f;
		}

		// todayDateIndex is the first slot whose expected date equals today's date string, or -1
		// when none does; the reward widgets use it for the tomorrow header.
		int todayDateIndex = -1;
		for (int i = 0; i < 7; ++i)
		{
			DailyLoginRewardMeta rwdMeta = record.GetRewardMeta(i);
			if (rwdMeta.expectedDate == DateTimeLib.ThapsterDateString)
			{
				todayDateIndex = i;
				break;
			}
		}

		for (int i = 0; i < 7; ++i)
		{
			// Set up UI element
			DailyLoginCheckInMeta chkMeta = record.GetCheckInMeta(i);
			DailyLoginRewardMeta rwdMeta = record.GetRewardMeta(i);

			datesUI[i].SetDate(rwdMeta.expectedDate);
			rewardsUI[i].Setup(ref chkMeta, ref rwdMeta, todayDateIndex);
		}
	}
	
	private void Start()
	{
		SetLocaleText();
		
		HardwareBack.Register(Close);
		UpdateScoreUI(0);

		// Start, not Awake, reads doCheckIn, because _Instantiate assigns it only after the dialog
		// has been created.
		if(doCheckIn)
		{
			Case1_CheckIn();
		}
		else
		{
			Case2_Display();
		}
		
	}
	
	private void SetLocaleText()
	{
		dailyLogIn.text = Locale.Strings.dailyLogIn;
		dailyLogInReceive.text = Locale.Strings.DailyLogInDialog_ReceiveButton;
		receivedDailyLogInReward.text = Locale.Strings.receivedDailyLogin_msg;
	}
	
	private DailyLogInRecord record;
	
	private void Update()
	{
		// Fill next
		if(targetAnimateScore > 0)
		{
			if(animateDelay > 0)
			{
				animateDelay -= Time.deltaTime;
			}
			else
			{
				if(currentAnimateScore < targetAnimateScore)
				{
					// Aiming 0.1 past the target lets the score overshoot and enter the clamp
					// below. Moving exactly to the target would never pass the > test, and
					// ShowGetItem would never be scheduled. The clamp runs only once, since the
					// score then equals the target.
					currentAnimateScore = Mathf.MoveTowards(currentAnimateScore, targetAnimateScore + 0.1f, Time.deltaTime * animateSpeed);

					if(currentAnimateScore > targetAnimateScore)
					{
						currentAnimateScore = targetAnimateScore;

						if (doCheckIn && record.isJustCheckedIn)
						{
							Invoke("ShowGetItem", 1f);
						}
					}

					UpdateScoreUI(currentAnimateScore);
				}
			}
		}
	}


	private void Case1_CheckIn()
	{
		// Without a Facebook connection, no check-in is tried and the dialog closes, which fires
		// onClosed.
		if (!FacebookConnect2.IsConnected)
		{
			Close();
			return;
		}

		DailyLogIn.CheckIn((DailyLogInCheckInResponse r) =>
		{
			if (r.ok)
			{
				// _Instantiate reads the saved date and the cached record next time to decide
				// whether a check-in is still due.
				PlayerPrefSettings.SetString("LastDailyLogInDate", r.date);
				DailyLogInRecord.Cache = r.dailyLogInRecord;
				OnRecordReceived(r.dailyLogInRecord);
			}
			else
			{
				Close();
			}
		});
	}
	
	private void Case2_Display()
	{
		if (DailyLogInRecord.Cache != null)
		{
			OnRecordReceived(DailyLogInRecord.Cache);
		}
		else
		{
			Close();
		}
	}
	
	
	public static void CheckIn(Action onClosed = null)
	{
		_Instantiate(true, onClosed);
	}
	
	public static void Show(Action onClosed = null)
	{
		_Instantiate(false, onClosed);
	}

	
	private static DailyLogInDialog _instance;
	/// <summary>
	/// instantiate to current window stack and take over hardware back button
	/// </summary>
	private static void _Instantiate(bool dontShowIfAlreadyCheckedInToday, Action onClosed)
	{
		// Instance already exist, prevent double run
		if (_instance != null)
		{
			// A second request while a dialog exists is dropped, and its onClosed is not called.
			return;
		}
		
		// Don't proceed if already checked-in today.
		string lastLogInDate = PlayerPrefSettings.GetString("LastDailyLogInDate", null);
		// A check-in is due when no record is cached or the stored date differs from today's. If
		// CheckIn is called with nothing due, onClosed runs at once and no dialog is created; Show
		// always creates one.
		bool doCheckIn = DailyLogInRecord.Cache == null || lastLogInDate != DateTimeLib.ThapsterDateString;
		if(dontShowIfAlreadyCheckedInToday && !doCheckIn)
		{
			if(onClosed != null)
                onClosed();

			return;
		}

		
		// Instantiate
		_instance = GlobalManager.instance.CreateDailyLoginDialog();
		_instance.onClosed = onClosed;
		_instance.doCheckIn = doCheckIn;
		_instance.closeIfAlreadyCheckedInToday = dontShowIfAlreadyCheckedInToday;
	}

	private void Close()
	{
		// Clearing the instance before onClosed lets the callback open a new dialog without
		// hitting the guard in _Instantiate. Nulling onClosed keeps it from firing twice.
		_instance = null;
		
		if(onClosed != null)
		{
			onClosed();
			onClosed = null;
		}
		
		Destroy(gameObject);
    }
}
