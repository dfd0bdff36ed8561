/*
 * Each helper builds an array of button captions and an array of actions, then passes them to
 * Show, which creates a box through GlobalManager and hands everything to its Set. Captions for
 * OK, Cancel, Yes, No and Retry come from the locale with English as the fallback. OneOption and
 * TwoOptions take their captions as given. Optional actions default to null, and every helper
 * forwards the exit button, icon, alignment and atlas settings unchanged.
 */
using System;
using UnityEngine;

// Message boxes: each call queues a box on GlobalManager (shown one at a time) with a title, a message, an
// optional icon and one button per action; a button closes the box, then runs its action.
public static class MsgBox {
    public static void OK(string title, string message, Action onOk = null, bool hasExitButton = false, string sprite = null, Texture texture = null, TextAlignment alignment = TextAlignment.Left, ThapsterAtlasId atlasId = ThapsterAtlasId.Menu) {
        Show(title, message, new[] { Text(Locale.GetString("ok"), "OK") }, new[] { onOk }, hasExitButton, sprite, texture, alignment, atlasId);
    }

    public static void OKCancel(string title, string message, Action onOk, Action onCancel = null, bool hasExitButton = false, string sprite = null, Texture texture = null, TextAlignment alignment = TextAlignment.Left, ThapsterAtlasId atlasId = ThapsterAtlasId.Menu) {
        // Captions and actions go in the same order, so the first button is OK with onOk and the
        // second is Cancel with onCancel.
        Show(title, message, new[] { Text(Locale.GetString("ok"), "OK"), Text(Locale.GetString("cancel"), "Cancel") }, new[] { onOk, onCancel }, hasExitButton, sprite, texture, alignment, atlasId);
    }

    public static void OneOption(string title, string message, string button, Action action = null, bool hasExitButton = false, string sprite = null, Texture texture = null, TextAlignment alignment = TextAlignment.Left, ThapsterAtlasId atlasId = ThapsterAtlasId.Menu) {
        Show(title, message, new[] { button }, new[] { action }, hasExitButton, sprite, texture, alignment, atlasId);
    }

    public static void TwoOptions(string title, string message, string button1, string button2, Action action1, Action action2 = null, bool hasExitButton = false, string sprite = null, Texture texture = null, TextAlignment alignment = TextAlignment.Left, ThapsterAtlasId atlasId = ThapsterAtlasId.Menu) {
        Show(title, message, new[] { button1, button2 }, new[] { action1, action2 }, hasExitButton, sprite, texture, alignment, atlasId);
    }

    public static void YesNo(string title, string message, Action onYes, Action onNo = null, bool hasExitButton = false, string sprite = null, Texture texture = null, TextAlignment alignment = TextAlignment.Left, ThapsterAtlasId atlasId = ThapsterAtlasId.Menu) {
        Show(title, message, new[] { Text(Locale.GetString("yes"), "Yes"), Text(Locale.GetString("no"), "No") }, new[] { onYes, onNo }, hasExitButton, sprite, texture, alignment, atlasId);
    }

    public static void RetryCancel(string title, string message, Action onRetry, Action onCancel, bool hasExitButton = false, string sprite = null, Texture texture = null, TextAlignment alignment = TextAlignment.Left, ThapsterAtlasId atlasId = ThapsterAtlasId.Menu) {
        // Unlike OKCancel and YesNo, RetryCancel gives onCancel no default.
        Show(title, message, new[] { Text(Locale.GetString("retry"), "Retry"), Text(Locale.GetString("cancel"), "Cancel") }, new[] { onRetry, onCancel }, hasExitButton, sprite, texture, alignment, atlasId);
    }

    /// <summary>
    /// Callers pass one action per caption, in the same order.
    /// </summary>
    public static void Show(string title, string message, string[] buttons, Action[] actions, bool hasExitButton = false, string sprite = null, Texture texture = null, TextAlignment alignment = TextAlignment.Left, ThapsterAtlasId atlasId = ThapsterAtlasId.Menu) {
        GlobalManager.instance.CreateUIMessageBox().Set(title, message, buttons, actions, hasExitButton, sprite, texture, alignment, atlasId);
    }

    // Button captions before a locale is loaded (the region choice) are English.
    static string Text(string localized, string english) {
        // A null or empty lookup falls back; for example, a missing "cancel" string shows
        // "Cancel".
        return string.IsNullOrEmpty(localized) ? english : localized;
    }
}
