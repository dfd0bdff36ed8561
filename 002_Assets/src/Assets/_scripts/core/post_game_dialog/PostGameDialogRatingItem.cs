/*
 * One selectable rating choice. A click is passed to the enclosing rating widget, which highlights
 * only this item and records its value.
 */
using UnityEngine;

public class PostGameDialogRatingItem : MonoBehaviour
{
    public UISprite highlight;
    public SongRatingChoice ratingValue;
    private PostGameDialogRatingWidget parentWidget;

	private void Awake () 
    {
        parentWidget = gameObject.GetComponentInParent<PostGameDialogRatingWidget>();
        HighlightOff();
	}

    public void HighlightOn()
    {
        highlight.enabled = true;
    }

    public void HighlightOff()
    {
        highlight.enabled = false;
    }

    private void OnClicked()
    {
        parentWidget.OnItemClicked(this);
    }
}
