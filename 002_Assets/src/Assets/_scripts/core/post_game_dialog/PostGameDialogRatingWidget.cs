/*
 * Keeps a single selected rating among its child items; PostGameDialog.Close reads SelectedItem
 * and sends its value. Nothing is selected until a click.
 */
using UnityEngine;

public class PostGameDialogRatingWidget : MonoBehaviour
{
    public PostGameDialogRatingItem SelectedItem { get; private set; }
    public GameObject root;
    private PostGameDialogRatingItem[] items;

    private void Awake()
    {
        items = gameObject.GetComponentsInChildren<PostGameDialogRatingItem>();
    }

    public void OnItemClicked(PostGameDialogRatingItem item)
    {
        foreach (var i in items)
        {
            i.HighlightOff();
        }
        item.HighlightOn();
        SelectedItem = item;
    }
}
