using System;
using UnityEngine;

/// <summary>
/// A MonoBehaviour on each player button. It holds the click callback, a per-frame hook and the
/// GUIText and GUITexture whose alpha it drives. Show and Hide only set flags and timers. Update
/// then fades the alpha over FADE_TIME, or applies it at once, and deactivates the object when a
/// hide ends. With AutoHide on, the component hides itself HIDE_TIME seconds after the last Show.
/// SetText keeps a black shadow copy in step with the label.
/// </summary>
public class ZendaToPlayerUIComponent : MonoBehaviour
{
    public Action callback;
    public Action onUpdateEvent;
    public GUIText uiText;
    public GUIText uiTextShadow { get; private set; }
    public GUITexture uiTexture;
    private const float SHADOW_ALPHA = 0.75f;
    private const float HIDE_TIME = 2.0f;
    private const float FADE_TIME = 0.5f;
    /// <summary>
    /// IsSetShow starts true, so the first Update sets full alpha. Each flag clears itself once its
    /// fade ends.
    /// </summary>
    private bool IsSetHide = false;
    private bool IsSetShow = true;

    public bool AutoHide = false;

    /// <summary>
    /// This counts down only while AutoHide is on. Every Show call resets it.
    /// </summary>
    public float HideTimeLeft = HIDE_TIME;

    /// <summary>
    /// A value of -1 means no fade is running. The next Update then jumps straight to the final
    /// alpha.
    /// </summary>
    private float FadeInTimeLeft = -1;
    private float FadeOutTimeLeft = -1;

    public void Show(bool isFade = false)
    {
        HideTimeLeft = HIDE_TIME;
        // This acts only when the component is not already showing. The hide-timer reset above
        // happens either way.
        if (!IsSetShow)
        {
            if (isFade)
            {
                FadeInTimeLeft = FADE_TIME;
            }

            IsSetShow = true;
            IsSetHide = false;

            gameObject.SetActive(true);
        }
    }

    public void Hide(bool isFade = false)
    {
        // The object is not deactivated here. Update does that once the fade-out time has run out.
        if (!IsSetHide)
        {
            if (isFade)
            {
                FadeOutTimeLeft = FADE_TIME;
            }

            IsSetShow = false;
            IsSetHide = true;
        }
    }

    private void Update()
    {

        if (AutoHide && HideTimeLeft > 0)
        {
            HideTimeLeft -= Time.deltaTime;
        }
        else if (AutoHide && HideTimeLeft <= 0)
        {
            Hide(true);
        }

        if (IsSetShow)
        {
            if (FadeInTimeLeft <= 0)
            {
                IsSetShow = false;
                SetTexturesAlpha(1);
            }
            else
            {
                FadeInTimeLeft -= Time.deltaTime;

                // For example, 0.2 s into a 0.5 s fade, 0.3 s are left, which gives an alpha of 1
                // - 0.6 = 0.4.
                SetTexturesAlpha(1 - FadeInTimeLeft / FADE_TIME);
            }
        }
        else if (IsSetHide)
        {
            if (FadeOutTimeLeft <= 0)
            {
                IsSetHide = false;
                SetTexturesAlpha(0);
                // Deactivating the object stops this Update, so only an outside call to Show
                // brings it back.
                gameObject.SetActive(false);
            }
            else
            {
                FadeOutTimeLeft -= Time.deltaTime;

                SetTexturesAlpha(FadeOutTimeLeft / FADE_TIME);
            }
        }

        if (onUpdateEvent != null)
        {
            onUpdateEvent();
        }
    }

    public void SetTexturesAlpha(float alpha)
    {
        if (uiText != null)
        {
            uiText.color = new Color(uiText.color.r, uiText.color.g, uiText.color.b, alpha);
        }
        if (uiTextShadow != null)
        {
            // The shadow alpha is scaled by SHADOW_ALPHA, so the shadow fades in step with the
            // text but stays fainter.
            uiTextShadow.color = new Color(uiTextShadow.color.r, uiTextShadow.color.g, uiTextShadow.color.b, alpha * SHADOW_ALPHA);
        }
        if (uiTexture != null)
        {
            uiTexture.color = new Color(uiTexture.color.r, uiTexture.color.g, uiTexture.color.b, alpha);
        }
    }

    public void SetText(string text)
    {
        if (uiText != null)
        {
            // The shadow is created once, on the first call with uiText set. It copies the text
            // settings at that moment, so later changes to uiText are not mirrored.
            if (uiTextShadow == null)
            {
                GameObject shadow = new GameObject("TextShadow");
                shadow.transform.parent = uiText.transform;
                // The offset depends on whether uiTexture is already set. Callers must assign
                // uiTexture before SetText to get the larger offset.
                shadow.transform.localPosition = uiTexture == null ? new Vector3(0.001f, -0.001f, 1) : new Vector3(0.025f, -0.025f, 1);
                uiTextShadow = shadow.AddComponent<GUIText>();
                uiTextShadow.font = uiText.font;
                uiTextShadow.fontSize = uiText.fontSize;
                uiTextShadow.fontStyle = uiText.fontStyle;
                uiTextShadow.anchor = uiText.anchor;
                uiTextShadow.alignment = uiText.alignment;
                uiTextShadow.pixelOffset = uiText.pixelOffset;
                uiTextShadow.richText = uiText.richText;
                uiTextShadow.color = new Color(0, 0, 0, SHADOW_ALPHA);
            }

            uiText.text = text;
            uiTextShadow.text = text;
        }
    }
}
