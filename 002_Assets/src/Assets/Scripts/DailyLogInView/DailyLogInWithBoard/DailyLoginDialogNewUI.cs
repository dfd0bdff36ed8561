/*
 * Opens at most one daily-login dialog at a time through CheckIn or Show, both of which route to
 * _Instantiate. _Instantiate decides from the cached record and the stored last-login date whether
 * a server check-in is needed. StartShow then either calls DailyLogInNewAPI.CheckIn, storing the
 * date and caching the returned record, or reuses the cache. Both paths end in OnRecordReceived,
 * which builds one item per reward, highlights today, and on a fresh check-in schedules a local
 * notification and sends analytics. Close clears the static instance, runs the callback once and
 * destroys the object; the hardware back button is routed to Close.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Meldania.Notification.LocalNotiAdaptor;
using UnityEngine.UI;

public class DailyLoginDialogNewUI : MonoBehaviour
{
    public GameObject mainUI;
    public GameObject LayoutUI;
    public DailyLoginItemNewUI dailyItemPrefab;
    public List<DailyLoginItemNewUI> dailyItemList;

    public AudioClip sfx_fadeIn;
    public AudioClip sfx_fadeOut;
    public AudioClip sfx_Boom;

    public Text textTitle, textDetail, textButtonOk;

    Action onClosedCallback;
    bool doCheckIn; //let's check whether we really need to check in. if we need check in, the variable below will be set.
    bool closeIfAlreadyCheckedInToday; //This dialog might only want to show if user has not checked in yet.
    int currentDate; //which date we are actually checked in.
    /// <summary>
    /// Stops repeated button presses from replaying the sound and closing twice.
    /// </summary>
    bool clickOnce;

    /// <summary>
    /// Non-null while a dialog exists. _Instantiate returns early on it, and Close resets it.
    /// </summary>
    private static DailyLoginDialogNewUI _instance;

    /// <summary>
    /// Assumes at least one object tagged "uGUICamera" exists, since element 0 is read unchecked.
    /// The main UI stays hidden until a record arrives.
    /// </summary>
    void Awake()
    {
        var uiCameraObjects = GameObject.FindGameObjectsWithTag("uGUICamera");
        var canvas = GetComponent<Canvas>();
        var cam = uiCameraObjects[0].GetComponent<Camera>();
        if (canvas != null)
        {
            canvas.worldCamera = cam;
            canvas.sortingLayerName = "UI";
        }

        HideUI();
    }

    void StartShow()
    {
        HardwareBack.Register(Close);
        if (doCheckIn) Case1_CheckIn();
        else Case2_Display();
    }

    public void OnClose()
    {
        if (!clickOnce)
        {
            GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonMain);
            clickOnce = true;
            Close();
        }
    }

    #region daily login
    /// <summary>
    /// Raises sortingOrder by one so that the item, scaled to 1.3, draws over its neighbours.
    /// </summary>
    void MarkThisDay(DailyLoginItemNewUI date)
    {
        date.ShowLight();
        date.canvas.sortingOrder++;
        date.gameObject.transform.localScale = new Vector3(1.3f, 1.3f, 1f);
    }

    void SetupItem(DailyLoginItemNewUI date, string key, string value)
    {
        ConversionAttribute attribute;
        // An item is activated only when its type string parses.
        if (ConversionAttribute.TryParse(key, out attribute))
        {
            date.Setup(attribute, value);
            date.gameObject.SetActive(true);
        }
    }
    #endregion

    #region Check-in methods
    void OnRecordReceived(DailyLogInNewRecord record)
    {
        #region Duplicate Check-in Prevention..
        // Only the CheckIn path sets closeIfAlreadyCheckedInToday, so Show still displays the
        // board for a day that is already claimed.
        if (!record.isJustCheckedIn && closeIfAlreadyCheckedInToday)
        {
            Close();
            return;
        }
        #endregion

        #region Local Noti Implement
        if (record.isJustCheckedIn)
        {
            bool noti = false;
            // The yes/no game variable goes through ToString and bool.TryParse. If parsing fails,
            // noti stays false and no notification is scheduled.
            bool.TryParse(GameVarsTable.Instance.GetValueYesNo("LocalNoti_DailyLogin").ToString(), out noti);
            if (noti)
            {
                var times = CountDownHelper.GetNextDateCountDown();

                // Falls back to built-in text when the localized string is null.
                string notiString = Locale.Strings.LocalNoti_dailyLoginDefault ?? "New daily reward is available, receive new item now!";

                MeldaniaNotiAdaptor.SetLocalNoti(
                            LocalNotiEnum.DailyLoginNoti, times, notiString, Color.white, "Thapster TV");
            }
        }
        #endregion

        ShowUI();

        currentDate = record.TodayDateIndex;
        // Holds today's reward, which the loop below picks by matching Index to currentDate.
        DailyLoginRewardNewMeta data = new DailyLoginRewardNewMeta();

        // All items are created before any is set up, so the loop below can address them by day
        // number.
        dailyItemList = new List<DailyLoginItemNewUI>();
        for (int i = 0; i < record.currentMeta.rewards.Count; i++)
        {
            var daily_item_gameObject = Instantiate(dailyItemPrefab);
            daily_item_gameObject.transform.SetParent(LayoutUI.transform);
            daily_item_gameObject.transform.localScale = new Vector3(1, 1, 1);
            dailyItemList.Add(daily_item_gameObject);
        }
        
        foreach (var item in record.currentMeta.rewards)
        {
            // An Index such as "01" parses to 1 and fills slot 0, so the indices must run from 1
            // to the reward count or the list access throws.
            int index = Int32.Parse(item.Index); // from day 1 to 31
            dailyItemList[index - 1].dateNumber = index;
            SetupItem(dailyItemList[index - 1], item.Type, item.Value);
            if (Int32.Parse(item.Index) == currentDate)
            {
                data = item;
            }
        }

        // TodayDateIndex is -1 when dayIndex does not parse, and that case is skipped here.
        if (currentDate > 0 && currentDate <= dailyItemList.Count)
            MarkThisDay(dailyItemList[currentDate - 1]);

        ConversionAttribute attribute;
        long temp_value = long.Parse(data.Value);

        // Analytics are sent only on a fresh check-in, with the reward amount, by reward kind.
        if (record.isJustCheckedIn)
        {
            if (ConversionAttribute.TryParse(data.Type, out attribute))
            {
                MeldaniaAnalyticsTagManager.TrackEventDailyLogin(currentDate);
                if (attribute.conversionKey == ConversionKey.VIP)
                {
                    MeldaniaAnalyticsTagManager.TrackEventDailyLoginRewardVIP(temp_value);
                }
                else if (attribute.conversionKey == ConversionKey.ThapCoin)
                {
                    MeldaniaAnalyticsTagManager.TrackEventDailyLoginRewardCoin(temp_value);
                }
                else if (attribute.conversionKey == ConversionKey.ThapPoint)
                {
                    MeldaniaAnalyticsTagManager.TrackEventDailyLoginRewardGem(temp_value);
                }
                else if (attribute.conversionKey == ConversionKey.TF)
                {
                    MeldaniaAnalyticsTagManager.TrackEventDailyLoginRewardThemeFragment(
                        ProductsTable.Instance.GetDisplayName(attribute.productId), temp_value);
                }
                else if (attribute.conversionKey == ConversionKey.Egg)
                {
                    MeldaniaAnalyticsTagManager.TrackEventEgg("daily login reward",
                        GuardianEgg.Get((int)attribute.triggers.Value).Name, temp_value);
                }
            }
       }
    }

    void Case1_CheckIn()
    {
        // Without a Facebook connection the dialog closes at once, and Close still runs the
        // caller's callback.
        if (!FacebookConnect2.IsConnected)
        {
            Close();
            return;
        }

        DailyLogInNewAPI.CheckIn(r =>
        {
            if (r.ok)
            {
                // _Instantiate compares this saved date with DateTimeLib.ThapsterDateString to
                // skip a second server check-in on the same day.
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

    void Case2_Display()
    {
        if (DailyLogInNewRecord.Cache != null)
        {
            OnRecordReceived(DailyLogInNewRecord.Cache);
        }
        else
        {
            Close();
        }
    }
    #endregion

    #region Animation...
    void ShowUI()
    {
        mainUI.SetActive(true);
        if (sfx_fadeIn != null)
            GlobalManager.PlaySFX(sfx_fadeIn);

        // The boom sound plays 0.725 s after opening, only on the CheckIn path. Invoke looks the
        // method up by name, so renaming PlaySoundBoom silences it.
        if (closeIfAlreadyCheckedInToday)
            Invoke("PlaySoundBoom", 0.725f);
    }

    void HideUI()
    {
        mainUI.SetActive(false);
    }

    void PlaySoundBoom()
    {
        if (sfx_Boom != null)
            GlobalManager.PlaySFX(sfx_Boom);
    }
    #endregion

    public static void CheckIn(Action onClosed = null)
    {
        _Instantiate(true, onClosed);
    }

    public static void Show(Action onClosed = null)
    {
        _Instantiate(false, onClosed);
    }

    /// <summary>
    /// Example: with a cached record and a saved date equal to today, hasnt_check_in is false, so
    /// CheckIn only invokes onClosed while Show opens the dialog on the cache.
    /// </summary>
    private static void _Instantiate(bool dontShowIfAlreadyCheckedInToday, Action onClosed)
    {
        if (_instance != null) return;

        string lastLogin = PlayerPrefSettings.GetString("LastDailyLogInDate");
        bool hasnt_check_in = DailyLogInNewRecord.Cache == null || lastLogin != DateTimeLib.ThapsterDateString;

        if (dontShowIfAlreadyCheckedInToday && !hasnt_check_in)
        {
            if (onClosed != null) onClosed.Invoke();
            return;
        }

        _instance = GlobalManager.instance.CreateDailyLoginDialogNewUI();
        _instance.onClosedCallback = onClosed;
        _instance.doCheckIn = hasnt_check_in;
        _instance.closeIfAlreadyCheckedInToday = dontShowIfAlreadyCheckedInToday;
        _instance.StartShow();
    }

    /// <summary>
    /// _instance is cleared before the callback so the callback can open a new dialog. The callback
    /// is nulled after it runs so a second Close cannot fire it again.
    /// </summary>
    void Close()
    {
        _instance = null;
        if (onClosedCallback != null)
        {
            onClosedCallback();
            onClosedCallback = null;
        }

        // Unity's overloaded equality makes this check false once the object has been destroyed.
        if (this != null && gameObject != null)
            Destroy(gameObject);
    }
}
