/*
 * Shows the current account's level, an animated experience ring with a rotating arrow, and a VIP
 * badge. UpdateUI resets the ring to empty and sets a target fill, which Update eases toward each
 * frame. The VIP part subscribes to VIP events in Start and unsubscribes in OnDestroy only when a
 * VIP icon is wired. OnDestroy also aborts any profile-picture download still in flight.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Profiler : MonoBehaviour
{
    public RawImage display;

    public Text levelLabel;

    public Image expBar;
    private bool expAnimated = false;
    private float targetExpPercent;

    public GameObject expArrow;

    // VIP Related
    public GameObject vipIcon;
    public Text vipText;
    public FacebookSignIn_New fbSigin;

    public GameObject vipIconType;
    public bool useVIPIcon = false;

    void Start()
    {
        // Subscribes only when vipIcon is set, matching the guarded unsubscribe in OnDestroy.
        if (vipIcon != null) VIPManagerInstance.Instance.OnVIPEvent += Instance_OnVIPEvent;

        UpdateUI();
    }

    void OnDestroy()
    {
        if (profilePic != null) profilePic.Abort();

        if (vipIcon != null) VIPManagerInstance.Instance.OnVIPEvent -= Instance_OnVIPEvent;
    }

    void Instance_OnVIPEvent(object sender, VIPEventArgs e)
    {
        vipIcon.SetActive(e.active);
    }

    void Update()
    {
        if (!expAnimated)
        {
            // The stop test runs before this frame's step, so one more lerp is applied after the
            // fill gets within 0.0001 of the target.
            if (Mathf.Abs(expBar.fillAmount - targetExpPercent) <= 0.0001f) expAnimated = true;

            // Each frame closes a fraction of the gap equal to deltaTime times 5, e.g. about 8% at
            // 60 frames per second.
            float fill = Mathf.Lerp(expBar.fillAmount, targetExpPercent, Time.deltaTime * 5f);
            expBar.fillAmount = fill;

            // Maps the fill to degrees (0 to 360) on top of a -45 offset. For example, a fill of
            // 0.25 gives 90, so the arrow's z rotation is -135.
            float angle = 3.6f * fill * 100f;
            expArrow.transform.eulerAngles = new Vector3(0, 0, -45f - angle);
        }
    }

    public void UpdateUI()
    {
        EXPBar();

        if (vipIcon != null)
        {
            bool active = VIPManagerInstance.Instance.IsActive();
            vipIcon.SetActive(active);

            if (active)
            {
                if (useVIPIcon)
                {
                    vipIconType.SetActive(true);
                    vipText.enabled = false;
                }
                else
                {
                    vipIconType.SetActive(false);
                    vipText.enabled = true;

                    string remain = VIPManagerInstance.Instance.TimeRemainText();

                    // The "s" replacement runs first, so the "s" in the later inserted words is
                    // not replaced again. A text such as "2d 5h" becomes "2\nDays 5\nHours", and
                    // splitting on spaces keeps only "2\nDays".
                    remain = remain.Replace("s", "\nSec");
                    remain = remain.Replace("d", "\nDays");
                    remain = remain.Replace("h", "\nHours");
                    remain = remain.Replace("m", "\nMiniutes");

                    string[] split = remain.Split(' ');
                    if (split != null && split.Length > 0)
                    {
                        vipText.text = split[0];
                    }
                    else
                    {
                        vipText.text = remain;
                    }
                }
            }
        }
    }

    private FileManagerTransaction profilePic = null;

    private void LoadDisplay()
    {
        string facebookID = AccountPortal.CurrentAccountConnectedFacebookID;

        if (!string.IsNullOrEmpty(facebookID) && AccountPortal.HasCurrentAccountID)
        {
            // Runs only with both a connected Facebook id and an account id. The callback sets the
            // texture on success, and on every outcome disposes the transaction and clears the
            // field, so OnDestroy does not abort a finished download.
            profilePic = Download.FacebookProfilePicture(facebookID, false, true, false, delegate(FileManagerTransaction t)
            {
                if (!t.HasError)
                {
                    display.texture = t.www_downloadFile.textureNonReadable;
                }
                t.Dispose();
                profilePic = null;
            });
        }
    }

    private void EXPBar()
    {
        // Clearing expAnimated restarts the easing in Update, which starts from a fill of 0 and an
        // arrow at -45.
        expAnimated = false;

        int exp = AccountPortal.CurrentAccountExp;

        int level = ExpCalculator.GetCurrentLevel(exp);

        int currentLevelExp;
        int nextLevelExp;
        float progress;

        ExpCalculator.CurrentLevelExp(exp, out currentLevelExp, out nextLevelExp, out progress);

        levelLabel.text = level.ToString();

        expBar.fillAmount = 0;

        targetExpPercent = progress;

        expArrow.transform.eulerAngles = new Vector3(0, 0, -45f);
    }
}
