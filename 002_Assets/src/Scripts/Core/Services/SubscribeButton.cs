/*
 * Subscribe button that stays hidden while the player is subscribed. On tap it starts
 * PushNotificationService.Subscribe and shows itself again if subscribing fails.
 */
using Meldania.Engine;
using UnityEngine;

public class SubscribeButton : MonoBehaviour
{
    private void Awake()
    {
        // Visibility follows the persisted flag each time the component wakes.
        if (PushNotiSettings.IsUserSubscribed)
        {
            HideButton();
        }
        else
        {
            ShowButton();
        }
    }

    /// <summary>
    /// Called when user click "Subscribe Button".
    /// </summary>
    public void Subscribe()
    {
        MeldaniaAnalyticsTagManager.TrackEventSubscribeClick();

        if (ApplicationHelper.IsOnRealMobile == false)
        {
            return;
        }

        // Hidden before the request so it can't be tapped twice; passing gameObject lets a server
        // error reactivate it, and the error action reactivates it as well.
        HideButton();

        PushNotificationService.Subscribe(true, gameObject, () =>
        {
            MeldaniaAnalyticsTagManager.TrackEventSubscribeSuccess();
        }, () =>
        {
            MeldaniaAnalyticsTagManager.TrackEventSubscribeFail();
            ShowButton();
        });
    }

    /// <summary>
    /// Called when user click "Unsubscribe Button".
    /// </summary>
    [System.Obsolete]
    public void Unsubscribe()
    {
        PushNotificationService.Unsubscribe();
        ShowButton();
    }

    private void HideButton()
    {
        gameObject.SetActive(false);
    }

    private void ShowButton()
    {
        gameObject.SetActive(true);
    }
}
