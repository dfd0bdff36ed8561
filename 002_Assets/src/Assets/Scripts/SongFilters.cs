/*
 * Chooses which fixed filter tab objects appear and registers them with SongFilterTabManager in
 * order: Featured, Discover, All, then the rest, with MyAlbum last. The order matters because the
 * manager scrolls by tab index. TC, Coming Soon, Free and Exclusive are switched off. Top Chart
 * depends on a region attribute and is turned off in Classic mode. MyAlbum shows only in Classic
 * mode when an owned song has a sequence for the current mode and difficulty.
 */
using UnityEngine;
using System.Collections.Generic;

public class SongFilters : MonoBehaviour
{
    public SongFilterTabManager manager;
    public GameObject featured;
    public GameObject discover;
    public GameObject all;
    public GameObject topchart;
    public GameObject myalbum;
    public GameObject free;
    public GameObject tc;
    public GameObject exclusive;
    public GameObject comingsoon;

    bool tvfilters = true;

    void Awake()
    {
        tc.gameObject.SetActive(false);
        comingsoon.gameObject.SetActive(false);
        free.gameObject.SetActive(false);

        topchart.gameObject.SetActive(AppRegionMeta.Active.GetAttributeBool("FilterTopChartEnabled", false));

        exclusive.gameObject.SetActive(false);

        if (TheGame.GameMode == TheGameMode.Classic)
        {
            topchart.SetActive(false);
        }

        // Featured is registered only when it is already active and the game is in YouTube mode.
        // Otherwise it is deactivated.
        if (featured.activeSelf && TheGame.GameMode == TheGameMode.YouTube)
        {
            manager.AddTab(featured);
        }
        else
        {
            featured.SetActive(false);
        }
        if (discover.activeSelf)
        {
            manager.AddTab(discover);
        }
        if (all.activeSelf)
        {
            manager.AddTab(all);
        }
        // tc, comingsoon, free and exclusive were deactivated above, so their activeSelf checks
        // find false here.
        if (tc.activeSelf)
        {
            manager.AddTab(tc);
        }
        if (comingsoon.activeSelf)
        {
            manager.AddTab(comingsoon);
        }
        if (free.activeSelf)
        {
            manager.AddTab(free);
        }

        if (topchart.activeSelf)
        {
            manager.AddTab(topchart);
        }

        if (exclusive.activeSelf)
        {
            manager.AddTab(exclusive);
        }

        var showMyAlbum = false;

        // Classic mode only. Thapster mode does not allow MyAlbum take up space.
        if (TheGame.GameMode == TheGameMode.Classic)
        {
            List<string> filteredProductIds = new List<string>();
            // Passing null meta is allowed here because the MyAlbum filter never reads it.
            SongFilterer.Filter(SongFilter.MyAlbum, null, filteredProductIds);

            for (int i = 0; i < filteredProductIds.Count; i++)
            {
                if (ProductsTable.Instance.HasAttribute(filteredProductIds[i], GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty)))
                {
                    showMyAlbum = true;
                    break;
                }
            }
        }

        // The tab object is turned on or off here, before the activeSelf check that decides
        // registration.
        myalbum.gameObject.SetActive(showMyAlbum);
        if (myalbum.activeSelf)
        {
            manager.AddTab(myalbum);
        }
    }
}
