/// <summary>
/// Builds lists of song product ids for the song select filters and supplies each filter's display
/// labels. Filter picks one private scan from the SongFilter value. Each scan walks every item of
/// ProductsTable.Instance.ddbTable, uses the item's hash key as the product id, and appends the ids
/// that pass a chain of early-continue checks to the caller's list. The list is not cleared first,
/// so results add to whatever it already holds. RemoveSongByMode is the one pass that removes ids,
/// so it only has an effect on a list that is already filled. The checks read shared singletons
/// (ProductsTable, InventoryTable, TopChartTable) and the static TheGame state.
/// </summary>
public static class SongFilterer
{
    /// <summary>
    /// Fills all four out values and returns true for the filters that have a tab look. Any other
    /// value, such as ComingSoon, NewRelease, Featured or Discover, reaches the default branch,
    /// which sets every out value to null and returns false. Callers should check the return value
    /// before they use the strings.
    /// </summary>
    public static bool GetFilterMeta(SongFilter filter, out string name, out string nameLocalized, out string description, out string spriteName)
    {
        switch (filter)
        {
            case SongFilter.All:
                // In Thapster mode the All tab takes its TM name and description. nameLocalized
                // and the sprite stay the same in both modes.
                if (TheGame.IsThapsterMode)
                {
                    name = Locale.Strings.SongSelectScreenFilter_TMAll;
                    nameLocalized = Locale.Strings.songSelectScreenFilter_all;
                    description = Locale.Strings.SongSelectScreenFilter_TMAll_Description;
                    spriteName = "ic_song_all";
                    return true;
                }
                name = Locale.Strings.SongSelectScreenFilter_All;
                nameLocalized = Locale.Strings.songSelectScreenFilter_all;
                description = Locale.Strings.SongSelectScreenFilter_All_Description;
                spriteName = "ic_song_all";
                return true;
            case SongFilter.TM_Exclusive:
                name = Locale.Strings.SongSelectScreenFilter_Exclusive;
                nameLocalized = Locale.Strings.songSelectScreenFilter_international;
                description = Locale.Strings.SongSelectScreenFilter_Exclusive_Description;
                spriteName = "ic_song_exclusive";
                return true;
            case SongFilter.TM_Queue:
                name = Locale.Strings.SongSelectScreenFilter_ComingSoon;
                nameLocalized = Locale.Strings.songSelectScreenFilter_comingSoon;
                description = Locale.Strings.SongSelectScreenFilter_ComingSoon_Description;
                spriteName = "ic_song_comingsoon";
                return true;
            case SongFilter.TC:
                name = Locale.Strings.SongSelectScreenFilter_TC;
                nameLocalized = Locale.Strings.songSelectScreenFilter_tc;
                description = Locale.Strings.SongSelectScreenFilter_TC_Description;
                spriteName = "ic_TC";
                return true;
            case SongFilter.TopChart:
                name = Locale.Strings.SongSelectScreenFilter_TopChart;
                nameLocalized = Locale.Strings.songSelectScreenFilter_topChart;
                description = Locale.Strings.SongSelectScreenFilter_TopChart_Description;
                spriteName = "ic_song_top";
                return true;
            case SongFilter.MyAlbum:
                name = Locale.Strings.SongSelectScreenFilter_MyAlbum;
                nameLocalized = Locale.Strings.songSelectScreenFilter_myAlbum;
                description = Locale.Strings.SongSelectScreenFilter_MyAlbum_Description;
                spriteName = "ic_song_my2";
                return true;
            case SongFilter.Free:
                // Free switches only its name and description on Thapster mode. The sprite
                // assignment below is shared by both branches.
                if (TheGame.IsThapsterMode)
                {
                    name = Locale.Strings.SongSelectScreenFilter_TMFree;
                    nameLocalized = Locale.Strings.songSelectScreenFilter_free;
                    description = Locale.Strings.SongSelectScreenFilter_TMFree_Description;
                }
                else
                {
                    name = Locale.Strings.SongSelectScreenFilter_Free;
                    nameLocalized = Locale.Strings.songSelectScreenFilter_free;
                    description = Locale.Strings.SongSelectScreenFilter_Free_Description;
                }
                spriteName = "ic_song_free2";
                return true;
            // Both tag filters share the literal "Custom" for every text field. The real tab label
            // comes from SongFilterTabMeta.name through SongFilterTab.Set.
            case SongFilter.CustomTags:
            case SongFilter.CustomTagsWithoutLock:
                name = "Custom";
                nameLocalized = "Custom";
                description = "Custom";
                spriteName = "ic_song_all";
                return true;

            default:
                // The chained assignment sets all four outs to null, which the compiler needs
                // before an out method can return.
                name = nameLocalized = description = spriteName = null;
                return false;
        }
    }

    /// <summary>
    /// Appends matching product ids to filteredProductIds. There is no default case, so a filter
    /// without a case here, such as Discover, leaves the list unchanged. Only the two tag cases
    /// read meta, so callers may pass null for any other filter, as SongFilters does for MyAlbum.
    /// </summary>
    public static void Filter(SongFilter filter, SongFilterTabMeta meta, System.Collections.Generic.List<string> filteredProductIds)
    {
        switch (filter)
        {
            case SongFilter.All:
                All(filteredProductIds);
                break;

            case SongFilter.ComingSoon:
                ComingSoon(filteredProductIds);
                break;

            case SongFilter.NewRelease:
                NewRelease(filteredProductIds);
                break;

            case SongFilter.MyAlbum:
                MyAlbum(filteredProductIds);
                break;

            case SongFilter.TopChart:
                TopChart(filteredProductIds);
                break;

            case SongFilter.Free:
                Free(filteredProductIds);
                break;

            case SongFilter.TC:
                TC(filteredProductIds);
                break;
            case SongFilter.TM_Exclusive:
                TM_Exclusive(filteredProductIds);
                break;
            case SongFilter.TM_Queue:
                TM_Queue(filteredProductIds);
                break;
            case SongFilter.CustomTags:
                // CustomTags passes withoutLock false, so locked songs stay in the list.
                // CustomTagsWithoutLock passes true, so locked songs are dropped.
                Tags(filteredProductIds, false, meta.filterTags);
                break;
            case SongFilter.CustomTagsWithoutLock:
                Tags(filteredProductIds, true, meta.filterTags);
                break;
            case SongFilter.RemoveSongByMode:
                RemoveSongByMode(filteredProductIds);
                break;
            case SongFilter.Featured:
                Featured(filteredProductIds);
                break;
        }
    }

    /// <summary>
    /// Keeps every level product that is visible in at least one of the two IsVisible variants
    /// selected by the first argument, false or true.
    /// </summary>
    private static void All(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            // The song is skipped only when both visibility variants return false. A song visible
            // in just one of them still passes.
            if (!ProductsTable.Instance.IsVisible(false, productId, false, false) && !ProductsTable.Instance.IsVisible(true, productId, false, false))
                continue;

            filteredProductIds.Add(productId);
        }
    }

    /// <summary>
    /// The same as All, except that the product must also be reported as coming soon by the
    /// one-argument IsComingSoon.
    /// </summary>
    private static void ComingSoon(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            if (!(ProductsTable.Instance.IsComingSoon(productId)))
                continue;

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            if (!ProductsTable.Instance.IsVisible(false, productId, false, false) && !ProductsTable.Instance.IsVisible(true, productId, false, false))
                continue;

            filteredProductIds.Add(productId);
        }
    }

    /// <summary>
    /// Keeps visible level products that are not coming soon and that IsValidToPlay(false, id)
    /// accepts.
    /// </summary>
    private static void NewRelease(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            if (ProductsTable.Instance.IsComingSoon(productId))
                continue;

            if (!ProductsTable.Instance.IsVisible(false, productId, false, false) && !ProductsTable.Instance.IsVisible(true, productId, false, false))
                continue;

            // Check if song is valid to play
            if (!(!ProductsTable.Instance.IsValidToPlay(false, productId)))
            {
                // This line is reached only when IsValidToPlay returns true, because the two
                // negations in the condition cancel out.
                filteredProductIds.Add(productId);
            }
        }
    }

    /// <summary>
    /// tags arrives from meta.filterTags. The song must hold at least one of the tags according to
    /// ContainsAnyFilterTag. Coming-soon songs are always excluded. Lock status counts only when
    /// withoutLock is true, and ProductLocker is then asked with Lane.None and Difficulty.None,
    /// which checks the song as a whole.
    /// </summary>
    private static void Tags(System.Collections.Generic.List<string> filteredProductIds, bool withoutLock, params string[] tags)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            if (ProductsTable.Instance.IsComingSoon(productId))
                continue;

            if (withoutLock && ProductLocker.IsLockedSong(productId, Lane.None, Difficulty.None))
                continue;

            if (!ProductsTable.Instance.IsVisible(false, productId, false, false) && !ProductsTable.Instance.IsVisible(true, productId, false, false))
                continue;

            if (!ProductsTable.Instance.ContainsAnyFilterTag(productId, tags))
                continue;

            filteredProductIds.Add(productId);
        }
    }

    /// <summary>
    /// Uses the one-argument IsVisible instead of the either-variant test, and checks visibility
    /// before the level-product check.
    /// </summary>
    private static void SD_All(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            if (!(ProductsTable.Instance.IsVisible(productId)))
                continue;

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            filteredProductIds.Add(productId);
        }
    }

    /// <summary>
    /// Keeps level products visible under the true variant of IsVisible only.
    /// </summary>
    private static void TM_All(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            if (!(ProductsTable.Instance.IsVisible(true, productId, false, false)))
                continue;

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            filteredProductIds.Add(productId);
        }
    }

    /// <summary>
    /// Has no visibility check. A product passes when it is online in Thapster mode, is exclusive
    /// to it, and is a level product.
    /// </summary>
    private static void TM_Exclusive(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        { 
            var productId = item.GetHashKey();

            if (!ProductsTable.Instance.IsThapsterModeOnline(productId))
                continue;

            if (!ProductsTable.Instance.IsThapsterModeExclusive(productId))
                continue;

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            filteredProductIds.Add(productId);
        }
    }

    /// <summary>
    /// A song qualifies when TopChartTable returns a raw rank with a value. Whether it is visible
    /// and a level product is checked before any rank lookup.
    /// </summary>
    private static void TopChart(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            if (!ProductsTable.Instance.IsVisible(productId))
                continue;

            if (!ProductsTable.Instance.IsLevelProduct(productId))
                continue;

            if (TopChartTable.Instance.GetCurrentRankRaw(productId).HasValue)
            {
                filteredProductIds.Add(productId);
            }
        }
    }

    /// <summary>
    /// Lists owned songs: visible in either variant, a level product, and present in
    /// InventoryTable.
    /// </summary>
    private static void MyAlbum(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            // Song is visible on song select screen
            if (!ProductsTable.Instance.IsVisible(false, productId, false, false) && !ProductsTable.Instance.IsVisible(true, productId, false, false))
                continue;

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            // MyAlbum
            if (InventoryTable.Instance.HasProduct(productId))
            {
                filteredProductIds.Add(productId);
            }
        }
    }

    /// <summary>
    /// The same as MyAlbum, but it uses the one-argument IsVisible.
    /// </summary>
    private static void SD_MyAlbum(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            // Song is visible on song select screen
            if (!(ProductsTable.Instance.IsVisible(productId)))
                continue;

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            // MyAlbum
            if (InventoryTable.Instance.HasProduct(productId))
            {
                filteredProductIds.Add(productId);
            }
        }
    }

    /// <summary>
    /// The same as MyAlbum, but it uses only the true variant of IsVisible.
    /// </summary>
    private static void TM_MyAlbum(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            // Song is visible on song select screen
            if (!(ProductsTable.Instance.IsVisible(true, productId, false, false)))
                continue;

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            // MyAlbum
            if (InventoryTable.Instance.HasProduct(productId))
            {
                filteredProductIds.Add(productId);
            }
        }
    }

    /// <summary>
    /// Checks only the false visibility variant and IsFeatured(false, …). Unlike the other scans,
    /// it does not require a level product.
    /// </summary>
    private static void Featured(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var hashKey = item.GetHashKey();

            // Visible song on song select screen
            if (!(ProductsTable.Instance.IsVisible(false, hashKey, false, false)))
                continue;

            if (!ProductsTable.Instance.IsFeatured(false, hashKey))
                continue;

            filteredProductIds.Add(hashKey);
        }
    }

    /// <summary>
    /// Lists songs the player does not own that have an active free offer. An owned song is skipped
    /// even while its offer is active.
    /// </summary>
    private static void Free(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            // Song is visible on song select screen
            if (!ProductsTable.Instance.IsVisible(false, productId, false, false) && !ProductsTable.Instance.IsVisible(true, productId, false, false))
                continue;

            if (InventoryTable.Instance.HasProduct(productId))
                continue;

            // Free
            if (!ProductsTable.Instance.IsFreeActive(productId))
                continue;

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            filteredProductIds.Add(productId);
        }
    }

    /// <summary>
    /// The same as Free, but it uses the one-argument IsVisible.
    /// </summary>
    private static void SD_Free(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            // Song is visible on song select screen
            if (!ProductsTable.Instance.IsVisible(productId))
                continue;

            if (InventoryTable.Instance.HasProduct(productId))
                continue;

            // Free
            if (!ProductsTable.Instance.IsFreeActive(productId))
                continue;

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            filteredProductIds.Add(productId);
        }
    }

    /// <summary>
    /// Uses IsFreeForever instead of IsFreeActive and does not check inventory, so owned songs can
    /// appear.
    /// </summary>
    private static void TM_Free(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            // Song is visible on song select screen
            if (!ProductsTable.Instance.IsVisible(true, productId, false, false))
                continue;

            if (!ProductsTable.Instance.IsFreeForever(productId))
                continue;

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            filteredProductIds.Add(productId);
        }
    }

    /// <summary>
    /// Lists songs visible in the true variant that are in early access or coming soon. Either flag
    /// is enough, because the song is skipped only when both are false.
    /// </summary>
    private static void TM_Queue(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            // Song is visible on song select screen
            if (!ProductsTable.Instance.IsVisible(true, productId, false, false))
                continue;

            if (!ProductsTable.Instance.IsThapsterModeEarlyAccess(productId) && !ProductsTable.Instance.IsComingSoon(true, productId))
                continue;

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            filteredProductIds.Add(productId);
        }
    }

    /// <summary>
    /// Lists songs that can be bought with ThapCoin in arcade play: visible, predicted to open in
    /// "Arcade" mode, allowed ThapCoin, and priced above zero.
    /// </summary>
    private static void TC(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            // Song is visible on song select screen
            if (!ProductsTable.Instance.IsVisible(productId))
                continue;

            // PredictPlayMode returns a string, and it must match "Arcade" exactly, including
            // case.
            var cell = PlayRequest.PredictPlayMode(productId);
            if (cell != "Arcade")
                continue;

            if (!ProductsTable.Instance.IsAllowThapCoin(productId))
                continue;

            int price = ProductsTable.Instance.GetArcadeThapCoin(productId);

            // A price of zero or below means the song has no usable coin price, so it is left out.
            if (price <= 0)
                continue;

            if (!(ProductsTable.Instance.IsLevelProduct(productId)))
                continue;

            filteredProductIds.Add(productId);
        }
    }

    /// <summary>
    /// Removes ids from filteredProductIds for songs that lack a sequence file for the current
    /// TheGame.Mode and TheGame.Difficulty. It scans the whole product table, so ids missing from
    /// the list are simply not found. List.Remove drops only the first match, so a duplicated id
    /// would leave one copy behind.
    /// </summary>
    private static void RemoveSongByMode(System.Collections.Generic.List<string> filteredProductIds)
    {
        foreach (var item in ProductsTable.Instance.ddbTable.Items)
        {
            var productId = item.GetHashKey();

            // The song is kept at this point if it has the sequence attribute, or if
            // IsComingSoon(true, …) holds.
            if (!ProductsTable.Instance.HasAttribute(productId, GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty)) && !ProductsTable.Instance.IsComingSoon(true, productId))
            {
                // Worked example: a song with no sequence that is coming soon only under the false
                // variant is kept outside Classic mode and removed in Classic mode. A song with no
                // sequence that is not coming soon is removed in every mode.
                if (!ProductsTable.Instance.IsComingSoon(false, productId) || TheGame.GameMode == TheGameMode.Classic)
                {
                    filteredProductIds.Remove(productId);
                }
            }
        }
    }
}
