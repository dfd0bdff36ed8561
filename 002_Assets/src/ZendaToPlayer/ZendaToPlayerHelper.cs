/*
 * Builds the legacy GUITexture and GUIText elements of an ad player and parents them to the
 * player's transform: the background, the click area, the image with its close button, and the
 * texture, label and label-with-icon buttons. The z component of each localPosition sets the
 * drawing order among them: image -1, background -2, click area -3, and buttons at their given
 * depth. Each button is a ZendaToPlayerUIComponent that the caller adds to the player's
 * uiComponents list so that CheckClick can route clicks to it. HitTest gives buttons an enlarged
 * touch box.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public static class ZendaToPlayerHelper
{
    internal static void SetBackgroundImage(Transform parentTransform)
    {
        GameObject bg = new GameObject("BG");
        bg.transform.SetParent(parentTransform);

        GUITexture backgroundSurface = bg.AddComponent<GUITexture>();
        // The texture is loaded from Resources by name. Every surface starts from the same centred
        // zero-size pixel inset on a full-scale transform.
        backgroundSurface.texture = Resources.Load("zendato_image_bg") as Texture2D;
        backgroundSurface.pixelInset = new Rect(
            Screen.width / 2,
            Screen.height / 2,
            0, 0);

        backgroundSurface.transform.localPosition = new Vector3(0, 0, -2);
        backgroundSurface.transform.localScale = new Vector3(1f, 1f, 1);
    }

    internal static GUITexture SetClickAreaImage(Transform parentTransform)
    {
        GameObject clickGO = new GameObject("ClickArea");
        clickGO.transform.SetParent(parentTransform);

        GUITexture clickArea = clickGO.AddComponent<GUITexture>();
        clickArea.texture = Resources.Load("zendato_white") as Texture2D;
        clickArea.pixelInset = new Rect(
            Screen.width / 2,
            Screen.height / 2,
            0, 0);

        clickArea.transform.localPosition = new Vector3(0, 0, -3);
        clickArea.transform.localScale = new Vector3(1f, 1f, 1);

        return clickArea;
    }

    internal static ZendaToImageScreen ShowImageAds(Transform parentTransform, ZendaToContent content, Action closeCallback, ref List<ZendaToPlayerUIComponent> uiComponents)
    {
        // Create Image After Components
        GameObject image = new GameObject("Image");
        image.transform.SetParent(parentTransform);
        ZendaToImageScreen imgScreen = new ZendaToImageScreen();

        imgScreen.displaySurface = image.AddComponent<GUITexture>();
        imgScreen.displaySurface.pixelInset = new Rect(
            Screen.width / 2,
            Screen.height / 2,
            0, 0);

        image.transform.localPosition = new Vector3(0, 0, -1);
        image.transform.localScale = new Vector3(1, 1, 1);

        // Create Close button
        imgScreen.closeButton = AddTextureButton(parentTransform, 1f, new Vector2(0.075f, 0.075f), new Vector2(-0.49f, 0.49f), new Vector2(1, -1), "zendato_close_bt", () =>
        {
            closeCallback();
        });

        // This hook runs from the button's Update, so the keys work only while the button is
        // active, which means after Show.
        imgScreen.closeButton.onUpdateEvent = () =>
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace))
            {
                closeCallback();
            }
        };
        uiComponents.Add(imgScreen.closeButton);
        // Hide without fade deactivates the button on its next Update. It stays hidden until
        // someone calls Show on it.
        imgScreen.closeButton.Hide();
        
        // The image is sized only after the download finishes. Until then the display surface has
        // no texture.
        content.Load((WWW www) =>
        {
            imgScreen.loadedImage = www.textureNonReadable;
            imgScreen.displaySurface.texture = imgScreen.loadedImage;

            float remainedWidth = Screen.width;
            float remainedHeight = Screen.height;
            float imgWidth = imgScreen.loadedImage.width;
            float imgHeight = imgScreen.loadedImage.height;
            // This fits the image to the screen and keeps its aspect ratio. For a 2000x500 image
            // on a 1920x1080 screen, 500/2000*1920 = 480 < 1080, so 600 px of height is left over.
            if (imgHeight / imgWidth * remainedWidth < remainedHeight)
            {
                remainedHeight -= imgHeight / imgWidth * remainedWidth;
                remainedWidth = 0;
            }
            else
            {
                // For a 1000x1000 image on 1920x1080, 1*1920 > 1080, so the width left over is
                // 1920 - 1080 = 840 px.
                remainedWidth -= imgWidth / imgHeight * remainedHeight;
                remainedHeight = 0;
            }

            // The negative inset size shrinks the full-screen surface by the leftover space, and
            // the half offset centres it. In the 840 px case, the image is 1080 px wide with 420
            // px bars on each side.
            imgScreen.displaySurface.pixelInset = new Rect(
                Screen.width / 2 + remainedWidth / 2,
                Screen.height / 2 + remainedHeight / 2,
                -remainedWidth, -remainedHeight);
        });

        return imgScreen;
    }
    
    /// <summary>
    /// Add the texture button.
    /// </summary>
    /// <returns>The texture button.</returns>
    /// <param name="parentTransform">Parent transform.</param>
    /// <param name="depth">Depth.</param>
    /// <param name="size">Size.</param>
    /// <param name="pivotScreenPosition">Pivot screen position.</param>
    /// <param name="shift">Shift.</param>
    /// <param name="textureName">Loading texture.</param>
    /// <param name="textLabel">Attach label.</param>
    public static ZendaToPlayerUIComponent AddTextureButton(Transform parentTransform, float depth, Vector2 size, Vector2 pivotScreenPosition, Vector2 shift, string textureName, Action callback, string textLabel = null)
    {
        // textureName must name a Texture2D in Resources, because its width and height are read
        // just below.
        Texture2D loadedTexture = Resources.Load<Texture2D>(textureName);
        float fixedAspectRatio = (float)Screen.height / (float)Screen.width;
        float textureAspectRatio = (float)loadedTexture.width / (float)loadedTexture.height;

        GameObject button = new GameObject("TextureButton_" + textureName);

        ZendaToPlayerUIComponent comp = button.AddComponent<ZendaToPlayerUIComponent>();

        //Text
        if (!string.IsNullOrEmpty(textLabel))
        {
            GUIText textTexture = button.AddComponent<GUIText>();
            textTexture.text = textLabel;
            textTexture.pixelOffset = new Vector2(Screen.width / 2, Screen.height / 2);
            textTexture.anchor = TextAnchor.MiddleCenter;
            textTexture.fontSize = 18;
            textTexture.fontStyle = FontStyle.Bold;

            comp.uiText = textTexture;
        }

        //Button texture
        GUITexture backgroundTexture = button.AddComponent<GUITexture>();

        backgroundTexture.texture = loadedTexture;
        backgroundTexture.pixelInset = new Rect(
            Screen.width / 2,
            Screen.height / 2,
            0, 0);

        // The x scale is corrected by the screen and texture ratios, so the on-screen shape
        // matches the texture. With size 0.075 on 1920x1080 and a square texture, x is
        // 0.075*0.5625 = 0.042, which gives 81 px by 81 px.
        Vector2 scale = new Vector2(
            size.x * fixedAspectRatio * textureAspectRatio,
            size.y
            );
        // The shift moves the button by half its scale away from the pivot. For the close button,
        // x = -0.49 + 0.021 and y = 0.49 - 0.0375, which puts its corner at the pivot.
        button.transform.localPosition = new Vector3(pivotScreenPosition.x + shift.x * scale.x / 2, pivotScreenPosition.y + shift.y * scale.y / 2, depth);
        button.transform.localScale = new Vector3(scale.x, scale.y, 1);

        // Assigning parent keeps the world position, so the position and scale set above are kept
        // in world terms rather than reinterpreted against the parent.
        button.transform.parent = parentTransform;

        comp.callback = callback;
        comp.uiTexture = backgroundTexture;
        comp.uiTexture.color = new Color(1f, 1f, 1f, 1f);

        return comp;
    }

    public static ZendaToPlayerUIComponent AddLabelButton(Transform parentTransform, float depth, Vector2 size, Vector2 pivotScreenPosition, Vector2 shift, string textLabel, Action callback, TextAnchor anchor = TextAnchor.MiddleCenter, FontStyle style = FontStyle.Normal)
    {
        GameObject button = new GameObject("LabelButton_" + textLabel);

        //Text
        GUIText textTexture = button.AddComponent<GUIText>();
        float fixedAspectRatio = (float)Screen.height / (float)Screen.width;

        ZendaToPlayerUIComponent comp = button.AddComponent<ZendaToPlayerUIComponent>();
        textTexture.text = textLabel;
        textTexture.pixelOffset = new Vector2(Screen.width / 2, Screen.height / 2);
        textTexture.anchor = anchor;
        // The font size follows the screen height. With a height of 1080 and size.y 0.05, it is
        // 36.
        textTexture.fontSize = (int)(Screen.height * size.y / 1.5f);
        textTexture.fontStyle = style;
        comp.uiText = textTexture;

        comp.SetText(textLabel);

        // A new GameObject has unit scale, so this ratio comes out as 1. The scale is used only
        // for the position shift, not applied to the transform.
        float textureAspectRatio = textTexture.transform.localScale.x / textTexture.transform.localScale.y;

        Vector2 scale = new Vector2(
            size.x * fixedAspectRatio * textureAspectRatio,
            size.y
            );
        button.transform.localPosition = new Vector3(pivotScreenPosition.x + shift.x * scale.x / 2, pivotScreenPosition.y + shift.y * scale.y / 2, depth);
        button.transform.parent = parentTransform;

        comp.callback = callback;

        return comp;
    }

    public static ZendaToPlayerUIComponent AddLabelIconButton(Transform parentTransform, float depth, Vector2 size, Vector2 pivotScreenPosition, Vector2 shift, string textLabel, Action callback, TextAnchor anchor = TextAnchor.MiddleRight, FontStyle style = FontStyle.Normal, string textureName = null)
    {
        // textureName must name a Texture2D in Resources, because its size drives both the scale
        // and the text offset.
        Texture2D loadedTexture = Resources.Load<Texture2D>(textureName);

        GameObject button = new GameObject("LabelButton_" + textLabel);

        //Text
        float fixedAspectRatio = (float)Screen.height / (float)Screen.width;
        float textureAspectRatio = (float)loadedTexture.width / (float)loadedTexture.height;

        ZendaToPlayerUIComponent comp = button.AddComponent<ZendaToPlayerUIComponent>();

        Vector2 scale = new Vector2(
            size.x * fixedAspectRatio * textureAspectRatio,
            size.y
            );


        //Button texture
        GUITexture backgroundTexture = button.AddComponent<GUITexture>();

        button.transform.localScale = new Vector3(scale.x, scale.y, 1);
        button.transform.localPosition = new Vector3(pivotScreenPosition.x + shift.x * scale.x / 2, pivotScreenPosition.y + shift.y * scale.y / 2, depth);
        button.transform.parent = parentTransform;

        backgroundTexture.texture = loadedTexture;
        backgroundTexture.pixelInset = new Rect(
            Screen.width / 2,
            Screen.height / 2,
            0, 0);

        GUIText textTexture = button.AddComponent<GUIText>();
        textTexture.text = textLabel;
        // The text is moved left from the screen centre by an amount that grows with size.x and
        // the icon's aspect ratio. With the default MiddleRight anchor, the label ends beside the
        // icon.
        textTexture.pixelOffset = new Vector2(Screen.width / 2 - size.x * textureAspectRatio * (Screen.height / 1.5f), Screen.height / 2);
        textTexture.anchor = anchor;
        textTexture.fontSize = (int)(Screen.height * size.y / 1.5f);
        textTexture.fontStyle = style;

        comp.uiText = textTexture;
        // uiTexture is set before SetText, so the shadow gets the offset used for textured
        // components.
        comp.uiTexture = backgroundTexture;
        comp.uiTexture.color = new Color(1f, 1f, 1f, 1f);
        comp.callback = callback;
        comp.SetText(textLabel);

        return comp;
    }

    public static bool HitTest(GUIElement element, Vector3 screenPosition, float scaling)
    {
        if (element != null)
        {
            // The box grows by (scaling - 1) times the size on each side. A rect at x with width
            // 100 and scaling 1.5 accepts x-50 to x+150. The y axis is treated the same way.
            float w = element.GetScreenRect().width * scaling;
            float h = element.GetScreenRect().height * scaling;
            float touchWidthMin = element.GetScreenRect().x - (w - element.GetScreenRect().width);
            float touchWidthMax = element.GetScreenRect().x + w;
            float touchHeightMin = element.GetScreenRect().y - (h - element.GetScreenRect().height);
            float touchHeightMax = element.GetScreenRect().y + h;

            if (screenPosition.x >= touchWidthMin && screenPosition.x <= touchWidthMax && screenPosition.y >= touchHeightMin && screenPosition.y <= touchHeightMax)
            {
                return true;
            }
        }

        // A null element never counts as hit.
        return false;
    }
}
