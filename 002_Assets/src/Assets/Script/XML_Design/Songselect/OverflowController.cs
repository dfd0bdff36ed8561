using UnityEngine;

// Shows the scroll hints of a list when its content is larger than its view.
public class OverflowController : MonoBehaviour
{
    public RectTransform view;
    public RectTransform content;
    public GameObject[] hints;

    public void Refresh()
    {
        Vector2 viewSize = view.rect.size;
        Vector2 contentSize = content.rect.size;
        bool overflow = contentSize.x > viewSize.x || contentSize.y > viewSize.y;
        foreach (GameObject hint in hints)
        {
            hint.SetActive(overflow);
        }
    }
}
