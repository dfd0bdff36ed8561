/*
 * Set is meant to run once, right after the box is made. It fills the texts and the icon and
 * creates one button per label. Each button's UIButtonMessage calls OnClickButton, which finds
 * that button's MsgBoxItem in items and runs the action at the same index. So buttons and actions
 * are parallel arrays. Close destroys the box before running the action, and isDestroyed lets only
 * the first close take effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The message box GlobalManager shows: a title, a message, an icon (a sprite of one of the game's atlases,
// or a texture) and a row of buttons made from buttonPrefab. A button, or the exit button, closes it.
public class UIMsgBox : MonoBehaviour {
    public static string defaultSpriteIcon = "info";

    public UILabel title;
    public UILabel message;
    public UISprite icon;
    public UITexture iconTexture;
    public GameObject buttonPrefab;
    public GameObject exitButton;
    public float buttonSpacing = 240f;
    public float buttonRowY = -160f;
    [HideInInspector]
    public bool isDestroyed;

    List<MsgBoxItem> items = new List<MsgBoxItem>();
    Action[] actions;

    public void Set(string title, string message, string[] buttons, Action[] actions, bool hasExitButton, string sprite, Texture texture, TextAlignment alignment, ThapsterAtlasId atlasId) {
        this.title.text = title;
        this.message.text = message;
        // Left and Right get their matching pivot; any other alignment centres the text.
        this.message.pivot = alignment == TextAlignment.Left ? UIWidget.Pivot.Left : (alignment == TextAlignment.Right ? UIWidget.Pivot.Right : UIWidget.Pivot.Center);
        icon.ThapsterAtlasId = atlasId;
        icon.spriteName = sprite;
        // A texture takes precedence over a sprite, and with neither no icon shows.
        icon.enabled = texture == null && !string.IsNullOrEmpty(sprite);
        iconTexture.mainTexture = texture;
        iconTexture.enabled = texture != null;
        exitButton.SetActive(hasExitButton);
        this.actions = actions;
        for (int i = 0; i < buttons.Length; i++) {
            GameObject button = Instantiate(buttonPrefab);
            button.transform.SetParent(transform, false);
            // Buttons are centred on x = 0 and spaced buttonSpacing apart: three buttons at 240
            // sit at -240, 0 and 240, and two sit at -120 and 120.
            button.transform.localPosition = new Vector3((i - (buttons.Length - 1) * 0.5f) * buttonSpacing, buttonRowY, 0f);
            MsgBoxItem item = button.GetComponent<MsgBoxItem>();
            item.label.text = buttons[i];
            items.Add(item);
            UIButtonMessage buttonMessage = button.GetComponentInChildren<UIButtonMessage>();
            buttonMessage.target = gameObject;
            buttonMessage.functionName = "OnClickButton";
        }
    }

    void OnClickButton(GameObject button) {
        Close(actions[items.IndexOf(button.GetComponentInParent<MsgBoxItem>())]);
    }

    // Sent by the exit button.
    void OnClickExit() {
        Close(null);
    }

    void Close(Action action) {
        if (isDestroyed)
            return;
        // Destroy only takes effect at the end of the frame, so this flag keeps a second click in
        // the same frame from running another action.
        isDestroyed = true;
        Destroy(gameObject);
        if (action != null)
            action();
    }

    void OnDestroy() {
        isDestroyed = true;
    }
}
