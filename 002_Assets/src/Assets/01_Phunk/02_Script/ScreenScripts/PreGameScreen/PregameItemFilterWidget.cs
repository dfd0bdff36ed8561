/*
 * Defines a filter tab for PreGameItemTable. A click applies the tab's filter, shows or hides the
 * more-theme widget, and restores the list camera's height to its Awake value. UpdateUI, which
 * ApplyFilter calls, highlights the tab whose filter is current.
 */
using UnityEngine;

public enum PregameItemFilter {
    Theme, BoosterAndEffector
}

public class PregameItemFilterWidget : MonoBehaviour
{
    public PreGameItemTable table;
    public Camera camera;
    public PregameItemFilter filter;
    public UISprite background;
    public GameObject moreTheme;
    public bool showMoreThemeWidget;

    private Vector3 originalCamPos;

    void Awake()
    {
        this.originalCamPos = this.camera.transform.localPosition;
    }

    public void UpdateUI()
    {
        if (this.background != null)
        {
            if (this.filter == table.currentFilter)
            {
                this.background.spriteName = "buy_bt_bg_blue";
            }
            else
            {
                this.background.spriteName = "button2";
            }
        }
    }

    void Click()
    {
        moreTheme.SetActive(showMoreThemeWidget);
        table.ApplyFilter(this.filter);
        // Only y is restored, so the list returns to its starting scroll height while x and z keep
        // their values.
        Vector3 cameraPos = this.camera.transform.localPosition;
        cameraPos.y = originalCamPos.y;
        this.camera.transform.localPosition = cameraPos;
    }
}
