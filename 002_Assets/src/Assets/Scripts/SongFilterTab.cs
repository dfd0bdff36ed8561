/*
 * Drives one filter tab button. It holds the tab's NGUI widgets and the filter it stands for, and
 * it switches between an active and an inactive look when its SongFilterTabManager asks. Click
 * reports the tab name to analytics, plays the manager's sound, and passes the tab to
 * manager.OnTabClick, which activates it and deactivates every other tab.
 */
using UnityEngine;

public class SongFilterTab : MonoBehaviour
{
    public SongFilterTabManager manager;

    public UISprite bg;
    public UILabel label;
    public UISprite icon;
    public UISprite bgIcon;
    public UIDragCamera dragCamera;
    public UIStretch stretch;

    public SongFilterTabMeta meta;

    public SongFilter filter;
    public string filterName;
    public SongSorting sorting;

    /// <summary>
    /// Configures a tag tab built from region meta. It always sets filter to CustomTags, so Set
    /// must run before AddTab, because AddTab calls SetInactive, which branches on filter.
    /// </summary>
    public void Set(SongFilterTabMeta meta)
    {
        this.meta = meta;

        filterName = meta.filterName;
        filter = SongFilter.CustomTags;

        SetLabel(meta.name);
    }

    public void SetLabel(string label)
    {
        // A null label shows as empty text.
        this.label.text = label ?? string.Empty;
    }

    public void SetIcon(string spriteName)
    {
        icon.spriteName = spriteName;
    }

    public void SetActive()
    {
        bg.enabled = true;

        this.transform.localScale = new Vector3(1, 1, 1);
        label.transform.localScale = new Vector3(30, 30, 1);
		
		// Discover, All and Featured leave bg where it is. Every other tab moves bg back to the
		// origin, which undoes the 40-unit shift that SetInactive applies.
		if( filter == SongFilter.Discover ||
			filter == SongFilter.All ||
			filter == SongFilter.Featured )
		{}
		else
		{
			bg.gameObject.transform.localPosition = new Vector3( 0, 0, 0 );
		}
		
        if (bgIcon != null)
        {
            bgIcon.spriteName = "button_blue_S_active";
        }
        icon.color = Color.white;
        label.color = Color.white;
    }

    public void SetInactive()
    {
        bg.enabled = false;

		if( filter == SongFilter.Discover ||
			filter == SongFilter.All ||
			filter == SongFilter.Featured )
		{
			this.transform.localScale = new Vector3(1, 1, 1);
        	label.transform.localScale = new Vector3(30, 30, 1);
		}
		else
		{
			// Other inactive tabs shrink to 0.8 scale, shift bg right by 40 and use a smaller
			// label.
			this.transform.localScale = new Vector3( 0.8f, 0.8f, 1.0f );
			bg.gameObject.transform.localPosition = new Vector3( 40, 0, 0 );
			label.transform.localScale = new Vector3(25, 25, 1);
		}
		
        if (bgIcon != null)
        {
            bgIcon.spriteName = "button_blue_S";
        }
        icon.color = new Color(1, 1, 1, 0.8f);
        label.color = new Color(1, 1, 1, 0.8f);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    void Click()
    {
        // With a filterName the analytics name becomes, for example, "CustomTags Rock". Without
        // one it is just the enum name, such as "Free".
        string tabName = string.Empty;
        if (!string.IsNullOrEmpty(filterName))
        {
            tabName = filter.ToString() + " " + filterName;
        }
        else
        {
            tabName = filter.ToString();
        }
        MeldaniaAnalyticsTagManager.TrackEventChangeSongTab(tabName);

        GlobalManager.PlaySFX(manager.sfx_filterButton);
        manager.OnTabClick(this);

        // Only the Free tab signals the tutorial, and it does so after the manager has handled the
        // click.
        if(filter == SongFilter.Free)
        {
            Tutorial.Signal(gameObject, null);
        }
    }
}
