/*
 * On start it reopens the filter tab kept in SongFilterTabManager's static fields, or shows All
 * when that tab is gone, then sets the theme-shop badge. Each filter method leaves exactly one of
 * the three panels showing. Discover and Featured only switch panels. Every other filter shows the
 * library and has the lister filter and sort it. Because the tab choice is static, it outlives the
 * scene until ClearCacheSongFilter resets it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

// The song select scene: filter tabs over the song library, the discover rows and the featured panel.
public class SongSelectScreen : MonoBehaviour
{
    public SongFilterTabManager tabManager;
    public ProductControlLister lister;
    public SongSelectLibraryPanel libraryPanel;
    public SongSelectDiscoverPanel discoverPanel;
    public SongSelectFeaturedPanel featuredPanel;
    public PlayerBar playerBar;
    public GameObject themeShopNewBadge;

    // Song select opens again on the first tab.
    public static void ClearCacheSongFilter()
    {
        SongFilterTabManager.CurrentFilter = SongFilter.All;
        SongFilterTabManager.CurrentCustomTag = null;
        SongFilterTabManager.shouldClearPageCache = true;
    }

    void Awake()
    {
        // Paired with the Unregister in OnDestroy, so a reloaded scene never leaves a handler for
        // a destroyed screen.
        HardwareBack.Register(Back);
    }

    void Start()
    {
        // The kept filter may name a custom tag that no longer has a tab; then the screen opens on
        // All rather than on a missing tab.
        if (tabManager.IsTabExist(SongFilterTabManager.CurrentFilter, SongFilterTabManager.CurrentCustomTag))
        {
            tabManager.OnTabClick(SongFilterTabManager.CurrentFilter, SongFilterTabManager.CurrentCustomTag);
        }
        else
        {
            Filter_All();
        }
        CheckThemeShopNewItem();
    }

    void OnDestroy()
    {
        HardwareBack.Unregister(Back);
    }

    void Back()
    {
        GlobalManager.PlaySFX(SoundEffectManager.SFXLocation.ButtonBack);
        // The home scene loads only after the one-second fade has finished.
        ScreenFader.FadeIn(1f, () => SceneManager.LoadScene(typeof(HomeScreen).Name));
    }

    void ShowLibrary()
    {
        discoverPanel.Hide();
        featuredPanel.Hide();
        libraryPanel.Show();
    }

    public void Filter_All()
    {
        ShowLibrary();
        lister.FilterAndSort(SongFilter.All, SongSorting.Default);
    }

    public void Filter_CustomTags(SongFilterTabMeta meta)
    {
        ShowLibrary();
        lister.FilterAndSort(SongFilter.CustomTags, SongSorting.DateAndLock, meta);
    }

    public void Filter_Others(SongFilter filter, SongSorting sorting)
    {
        // Discover and Featured return before the lister is called, so it keeps whatever list it
        // last built.
        if (filter == SongFilter.Discover)
        {
            libraryPanel.Hide();
            featuredPanel.Hide();
            discoverPanel.Show();
            return;
        }
        if (filter == SongFilter.Featured)
        {
            libraryPanel.Hide();
            discoverPanel.Hide();
            featuredPanel.Show();
            return;
        }
        ShowLibrary();
        lister.FilterAndSort(filter, sorting);
    }

    // After a dialog over the list closes: balances and badges may have changed.
    public void ResetUI()
    {
        playerBar.UpdateUI();
        CheckThemeShopNewItem();
    }

    public void CheckThemeShopNewItem()
    {
        bool hasNew = false;
        // Stops at the first skin that is both new and unseen in the theme shop; with no such
        // skin, or no skins at all, the badge stays hidden.
        foreach (DdbItem skin in ProductsTable.Instance.GetSkinProducts())
        {
            string skinId = skin.GetHashKey();
            if (ProductsTable.Instance.IsNew(skinId) && ThemeShopManager.IsUnseenTheme(skinId))
            {
                hasNew = true;
                break;
            }
        }
        themeShopNewBadge.SetActive(hasNew);
    }
}
