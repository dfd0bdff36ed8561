/*
 * Runs the seven-day daily-login popup. A static entry point creates at most one dialog, which
 * either sends a fresh check-in to the server or reuses the cached record, then lays out the seven
 * day items and highlights today's. CheckIn skips the dialog when today was already handled, while
 * Show displays it. After a fresh check-in the dialog stores the reply date, schedules a local
 * notification when the game var allows and sends analytics for today's reward. Close frees the
 * single-instance slot, runs onClosed once and destroys the dialog.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using UnityEngine.UI;
using System.Text;
using Meldania.Notification.LocalNotiAdaptor;
using Meldania.Notification.Local;

public class DailyLogInNewDialog : MonoBehaviour
{
	public GameObject frontUI;
	public GameObject backUI;
	public GameObject mainUI;
	public Transform frontTransform;

	public DailyLogInItem Day1;
	public DailyLogInItem Day2;
	public DailyLogInItem Day3;
	public DailyLogInItem Day4;
	public DailyLogInItem Day5;
	public DailyLogInItem Day6;
	public DailyLogInItem Day7;

	public AudioClip sfx_fadeIn;
	public AudioClip sfx_fadeOut;
	public AudioClip sfx_Boom;

	private Action onClosedCallback;
	private bool doCheckIn = false;
	private bool closeIfAlreadyCheckedInToday = false;
	/// <summary>
	/// Today's 1-based day number from the record. It is set before SetupItem runs, because
	/// SetupItem marks every item up to this day as active.
	/// </summary>
	private int currentDate = 0;
	private bool clickOnce;

	/// <summary>
	/// Non-null while a dialog is open. _Instantiate opens no other dialog until Close clears it.
	/// </summary>
	private static DailyLogInNewDialog _instance;

	private void Awake()
	{
		HideUI();
	}

	private void StartShow()
	{
		// Close is registered here and unregistered in Close, so the hardware back key closes the
		// dialog while it is open.
		HardwareBack.Register(Close, -1);
		if(doCheckIn)
		{
			Case1_CheckIn();
		}
		else
		{
			Case2_Display();
		}
	}

	private void OnClose()
	{
		// clickOnce ignores repeated close requests. The 0.7 second delay lets the reversed tweens
		// play before the object is destroyed.
		if(clickOnce == false)
		{
			clickOnce = true;
			ToggleChildrenTweens(frontUI);
			ToggleChildrenTweens(backUI);
			Invoke("Close", 0.7f);
			if(sfx_fadeOut != null)
			{
				GlobalManager.PlaySFX(sfx_fadeOut);
			}
		}
	}

	private void DestroyEnlargeTween()
	{
		if(Day1.root.GetComponent<TweenScale>() != null)
		{
			Destroy(Day1.root.GetComponent<TweenScale>());
		}
		if(Day2.root.GetComponent<TweenScale>() != null)
		{
			Destroy(Day2.root.GetComponent<TweenScale>());
		}
		if(Day3.root.GetComponent<TweenScale>() != null)
		{
			Destroy(Day3.root.GetComponent<TweenScale>());
		}
		if(Day4.root.GetComponent<TweenScale>() != null)
		{
			Destroy(Day4.root.GetComponent<TweenScale>());
		}
		if(Day5.root.GetComponent<TweenScale>() != null)
		{
			Destroy(Day5.root.GetComponent<TweenScale>());
		}
		if(Day6.root.GetComponent<TweenScale>() != null)
		{
			Destroy(Day6.root.GetComponent<TweenScale>());
		}
		if(Day7.root.GetComponent<TweenScale>() != null)
		{
			Destroy(Day7.root.GetComponent<TweenScale>());
		}
	}

	private void ToggleChildrenTweens(GameObject gameObject)
	{
		// Passing true includes tweeners on inactive children. Each tweener is enabled and
		// reversed, and its delay value is restored afterwards.
		UITweener[] tweeners = gameObject.GetComponentsInChildren<UITweener>(true);
		foreach(UITweener tweener in tweeners)
		{
			float delayedTime = tweener.delay;
			tweener.delay = 0;
			tweener.enabled = true;
			tweener.Toggle();
			tweener.delay = delayedTime;
		}
	}

	private void MarkThisDay(DailyLogInItem date)
	{
		date.ShowLight();
		date.transform.SetParent(frontTransform);
		date.gameObject.layer = LayerMask.NameToLayer("RandomReward");
		foreach(UIWidget uiwidget in date.gameObject.GetComponentsInChildren<UIWidget>(true))
		{
			uiwidget.gameObject.layer = LayerMask.NameToLayer("RandomReward");
		}
		// The item's root needs a TweenScale; without one, GetComponent returns null and this line
		// throws.
		date.root.GetComponent<TweenScale>().enabled = true;
	}

	private void SetupItem(DailyLogInItem date, String key, String value)
	{
		// Days up to and including today get the active frame. An item whose reward type does not
		// parse keeps its current active state.
		if(currentDate >= date.dateNumber)
		{
			date.frame.spriteName = "slide_item_slot_active";
		}
		ConversionAttribute attr;
		if (ConversionAttribute.TryParse(key, out attr))
		{
			date.Setup(attr, value);
			date.gameObject.SetActive(true);
		}
	}

	private void OnRecordReceived(DailyLogInNewRecord record)
	{
		// In check-in mode, a reply saying today was already checked in closes the dialog without
		// showing anything.
		if(record.isJustCheckedIn == false && closeIfAlreadyCheckedInToday == true)
		{
			Close();
			return;
		}
		if(record.isJustCheckedIn == true)
		{
			bool enable = false;
			// enable stays false when the game var text does not parse as a boolean, so no
			// notification is scheduled.
			bool.TryParse(GameVarsTable.Instance.GetValueYesNo("LocalNoti_DailyLogin").ToString(), out enable);
			if(enable)
			{
				long time = CountDownHelper.GetNextDateCountDown();
				string desc = Locale.Strings.LocalNoti_dailyLoginDefault ?? "New daily reward is available, receive new item now!";
				MeldaniaNotiAdaptor.SetLocalNoti(LocalNotiEnum.DailyLoginNoti, time, desc, Color.white, "Thapster TV", true, true, true, string.Empty, AnroidLocalNotification.NotificationExecuteMode.Exact);
			}
		}

		ShowUI();
		currentDate = record.TodayDateIndex;
		// Only values 1 to 7 mark a day; any other value leaves every item unmarked.
		switch(currentDate)
		{
			case 1: MarkThisDay(Day1); break;
			case 2: MarkThisDay(Day2); break;
			case 3: MarkThisDay(Day3); break;
			case 4: MarkThisDay(Day4); break;
			case 5: MarkThisDay(Day5); break;
			case 6: MarkThisDay(Day6); break;
			case 7: MarkThisDay(Day7); break;
		}
		DailyLoginRewardNewMeta currentDateMeta = new DailyLoginRewardNewMeta();
		foreach(DailyLoginRewardNewMeta meta in record.currentMeta.rewards)
		{
			// int.Parse throws when a reward's index is not a number. Indexes outside 1 to 7 set
			// up no item.
			switch(int.Parse(meta.Index))
			{
				case 1: SetupItem(Day1, meta.Type, meta.Value); break;
				case 2: SetupItem(Day2, meta.Type, meta.Value); break;
				case 3: SetupItem(Day3, meta.Type, meta.Value); break;
				case 4: SetupItem(Day4, meta.Type, meta.Value); break;
				case 5: SetupItem(Day5, meta.Type, meta.Value); break;
				case 6: SetupItem(Day6, meta.Type, meta.Value); break;
				case 7: SetupItem(Day7, meta.Type, meta.Value); break;
			}
			if(int.Parse(meta.Index) == currentDate)
			{
				currentDateMeta = meta;
			}
		}

		ConversionAttribute attr;
		// Today's reward value is parsed before the check-in test, so it must be numeric even when
		// only displaying.
		long value = long.Parse(currentDateMeta.Value);
		if(record.isJustCheckedIn && ConversionAttribute.TryParse(currentDateMeta.Type, out attr))
		{
			MeldaniaAnalyticsTagManager.TrackEventDailyLogin(currentDate);
			if(attr.conversionKey == ConversionKey.VIP)
			{
				MeldaniaAnalyticsTagManager.TrackEventDailyLoginRewardVIP(value);
			}
			else if(attr.conversionKey == ConversionKey.Theme)
			{
				// do nothing
			}
			else if(attr.conversionKey == ConversionKey.ThapCoin)
			{
				MeldaniaAnalyticsTagManager.TrackEventDailyLoginRewardCoin(value);
			}
			else if(attr.conversionKey == ConversionKey.ThapPoint)
			{
				MeldaniaAnalyticsTagManager.TrackEventDailyLoginRewardGem(value);
			}
			else if(attr.conversionKey == ConversionKey.TmTicket)
			{
				// do nothing
			}
			else if(attr.conversionKey == ConversionKey.TF)
			{
				MeldaniaAnalyticsTagManager.TrackEventDailyLoginRewardThemeFragment(ProductsTable.Instance.GetDisplayName(attr.productId), value);
			}
			else if(attr.conversionKey == ConversionKey.Egg)
			{
				MeldaniaAnalyticsTagManager.TrackEventEgg("daily login reward", GuardianEgg.Get((int)attr.triggers.Value).Name, value);
			}
		}
	}

	private void Case1_CheckIn()
	{
		// When FacebookConnect2 reports no connection, no check-in is sent and the dialog closes
		// at once.
		if(FacebookConnect2.IsConnected == false)
		{
			Close();
			return;
		}
		DailyLogInNewAPI.CheckIn(delegate(DailyLogInNewResponse r)
		{
			if(r.ok)
			{
				// Saving the reply date and the cache lets _Instantiate treat later calls on the
				// same date as already checked in.
				PlayerPrefSettings.SetString("LastDailyLogInDate", r.date);
				DailyLogInNewRecord.Cache = r.dailyLogInRecord;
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
		if(DailyLogInNewRecord.Cache != null)
		{
			OnRecordReceived(DailyLogInNewRecord.Cache);
		}
		else
		{
			Close();
		}
	}

	private void ShowUI()
	{
		mainUI.SetActive(true);
		if(sfx_fadeIn != null)
		{
			GlobalManager.PlaySFX(sfx_fadeIn);
		}
		if(closeIfAlreadyCheckedInToday)
		{
			// The boom sound plays only in check-in mode, 0.725 seconds after the fade-in sound.
			Invoke("PlaySoundBoom", 0.725f);
		}
	}

	private void HideUI()
	{
		mainUI.SetActive(false);
	}

	private void PlaySoundBoom()
	{
		if(sfx_Boom != null)
		{
			GlobalManager.PlaySFX(sfx_Boom);
		}
	}

	#region Static
	public static void CheckIn(Action onClosed = null)
	{
		_Instantiate(true, onClosed);
	}

	public static void Show(Action onClosed = null)
	{
		_Instantiate(false, onClosed);
	}

	private static void _Instantiate(bool dontShowIfAlreadyCheckedInToday, Action onClosed)
	{
		if(_instance != null)
		{
			return;
		}
		string lastDailyLogInDate = PlayerPrefSettings.GetString("LastDailyLogInDate", null);
		// Example: with a cached record and a stored date equal to today's string, this is false;
		// without a cache it is always true.
		bool isNewDay = DailyLogInNewRecord.Cache == null || lastDailyLogInDate != DateTimeLib.ThapsterDateString;
		if(dontShowIfAlreadyCheckedInToday && isNewDay == false)
		{
			if(onClosed != null)
			{
				onClosed();
			}
			return;
		}
		_instance = GlobalManager.instance.CreateDailyLoginNewDialog();
		_instance.onClosedCallback = onClosed;
		// Show on a new day also sends a check-in. Because closeIfAlreadyCheckedInToday is false,
		// it still displays the result when the server says today was already checked in.
		_instance.doCheckIn = isNewDay;
		_instance.closeIfAlreadyCheckedInToday = dontShowIfAlreadyCheckedInToday;
		_instance.StartShow();
	}
	#endregion

	private void Close()
	{
		HardwareBack.Unregister(Close);
		// _instance is cleared before onClosed runs, so the callback can open a new dialog right
		// away.
		_instance = null;
		if(onClosedCallback != null)
		{
			onClosedCallback();
			onClosedCallback = null;
		}
		if(gameObject != null)
		{
			Destroy(gameObject);
		}
	}
}
