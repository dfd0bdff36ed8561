/*
 * Keeps a dropdown template panel at the height it had on Awake, puts its canvas on the UI sorting
 * layer, and closes it along with an object named Blocker.
 */
using UnityEngine;

public class DropdownTemplate : MonoBehaviour {

    public RectTransform rectTransform;

    private float height;
	// Use this for initialization
    void Awake()
    {
        // Recorded before Start, which reapplies it as the vertical size.
        this.height = rectTransform.rect.height;

        Canvas rootCanvas = this.GetComponent<Canvas>();

        if (rootCanvas != null)
        {
            rootCanvas.sortingLayerName = "UI";
        }
    }
	void Start () {

        Debug.Log("Try set height");
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
	}

    public void TryClose()
    {
        GameObject blocker = GameObject.Find("Blocker");

        if (blocker != null)
            Destroy(blocker);

        Destroy(gameObject);
    }
}
