/*
 * Shows and hides the discover panel. On the first Show the table builds its rows and hands back a
 * sprite that the bottom-right anchor then follows; every later Show only refreshes the table.
 * Each frame, the drag collider is centred between the two anchors and scaled to span them.
 */
using UnityEngine;

public class SongSelectDiscoverPanel : MonoBehaviour
{
    public BoxCollider dragger;
    public SongSelectDiscoverTable table;
    public UIAnchor leftTop;
    public UIAnchor rightBottom;
    private bool firstShow = true;

    public void Show()
    {
        if (firstShow)
        {
            firstShow = false;

            // The sprite is forced to update at once so the anchor can take its position from it
            // before the panel becomes visible.
            UISprite referenceSprite = null;
            table.Setup(out referenceSprite);
            rightBottom.widgetContainer = referenceSprite;
            if (referenceSprite != null)
                referenceSprite.Update();
        }
        else
        {
            table.RefreshUI();
        }

        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    void Update()
    {
        // Example: with leftTop at (-100, 50) and rightBottom at (300, -150), size is (400, -200)
        // and the collider is centred at (100, -50).
        Vector2 size = new Vector2();
        size.x = rightBottom.transform.localPosition.x - leftTop.transform.localPosition.x;
        size.y = rightBottom.transform.localPosition.y - leftTop.transform.localPosition.y;

        Vector2 center = new Vector2();
        center.x = leftTop.transform.localPosition.x + size.x * 0.5f;
        center.y = leftTop.transform.localPosition.y + size.y * 0.5f;

        dragger.transform.localPosition = new Vector3(center.x, center.y, 0);
        dragger.transform.localScale = new Vector3(size.x, size.y, 1);
    }
}
