/*
 * Drives one selectable UI item: SetToggle applies the on/off state to an optional highlight
 * object, to optional colors on the texture and sprite, and to optional scaling. Clicks go through
 * OnSelectToggle to the owning NGUIToggleGroup, which decides which toggles turn on. Start applies
 * the serialized isOn and then registers with the group.
 */
using UnityEngine;

public class NGUIToggle : MonoBehaviour
{
    public bool isOn;
    public string id;
    public string name;
    public NGUIToggleGroup toggleGroup;
    public GameObject highlight;
	public UITexture image;
	public UISprite sprite;

    public bool isChangeColor;
    public Color toggleActive;
    public Color toggleDisactive;

    public bool isResize;
    public GameObject resizeRoot;
    public Vector3 activeSize = new Vector3(1.2f, 1.2f, 1);
    public Vector3 disactiveSize = new Vector3(0.7f, 0.7f, 1);


    void Start()
    {
        SetToggle(isOn);
        if (toggleGroup != null)
        {
            toggleGroup.AddToggle(this);
        }
    }

    /// <summary>
    /// Without a group, a click changes nothing, because the toggle never flips itself here.
    /// </summary>
    public void OnSelectToggle()
    {
        if (toggleGroup != null)
        {
            toggleGroup.SetToggleOn(this);
        }
    }

    public void SetToggle(bool isActive)
    {
        isOn = isActive;
        if (highlight != null)
        {
            highlight.SetActive(isActive);
        }
        if (isOn)
        {
            if (isChangeColor)
            {
				if(image!=null)
				{
					image.color = toggleActive;
				}
				if(sprite!=null)
				{
					sprite.color = toggleActive;
				}
            }
            // isResize requires resizeRoot to be assigned, since it is read without a check.
            if (isResize)
            {
                resizeRoot.transform.localScale = activeSize;
            }
        }
        else
        {
            if (isChangeColor)
            {
				if(image!=null)
				{
					image.color = toggleDisactive;
				}
				if(sprite!=null)
				{
					sprite.color = toggleDisactive;
				}
            }
            if (isResize)
            {
                resizeRoot.transform.localScale = disactiveSize;
            }
        }
    }
}
