using System;
using System.Collections.Generic;
using UnityEngine;

// Warnings shown at most once a session before an action (streaming a video on mobile data, if the option is on).
public static class Alerts
{
    static readonly HashSet<AlertType> shown = new HashSet<AlertType>();

    // Calls showAlert and returns true when the warning applies; the caller then waits for the player's answer.
    public static bool TryAlert(AlertType type, Action showAlert)
    {
        if (shown.Contains(type) || !Applies(type))
        {
            return false;
        }
        shown.Add(type);
        showAlert();
        return true;
    }

    public static void ClearMemorizedSessionAlert(AlertType type)
    {
        shown.Remove(type);
    }

    static bool Applies(AlertType type)
    {
        return type == AlertType.MobileDataCharge && Options.NonWifiAlert && Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork;
    }
}
