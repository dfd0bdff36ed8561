/*
 * Orders lists of product ids in place for each song-sorting choice, and fills a popup with the
 * choices a player can pick. Sort dispatches on the SongSorting value to one private method, which
 * builds a comparison from the product, inventory, chart, artist and locker tables and hands it to
 * List.Sort. The nested caches are created inside a single sort call, so each id's value is
 * computed once even though that id takes part in many comparisons; nothing is kept between calls.
 * Several orders chain keys, moving to the next key only when the earlier one ties.
 */
using UnityEngine;
using System.Collections.Generic;

public static class SongSorter
{
    /// <summary>
    /// Value providers for the caches below; the two-argument form receives the current Thapster
    /// mode flag from SortCache2.
    /// </summary>
    public delegate int SortEvalDelegate(string id);
    public delegate int? SortEvalDelegate2(bool isThapsterMode, string id);
    public delegate int? SortEvalDelegate3(string id);
    public delegate string SortEvalStringDelegate(string id);

    /// <summary>
    /// Memoizes one int per id: the first lookup runs the provider and stores the result, and later
    /// lookups for that id return the stored value without calling it. TryGetValue runs before Add,
    /// so Add never sees a duplicate key.
    /// </summary>
    public class SortCache : Dictionary<string, int>
    {
        public int GetOrAdd(string id, SortEvalDelegate add)
        {
            int result;
            if (!TryGetValue(id, out result))
            {
                result = add(id);
                Add(id, result);
            }
            return result;
        }
    }
    
    /// <summary>
    /// Same memoization for values that may be null; a null result is stored too, so a missing
    /// value is not looked up again.
    /// </summary>
    public class SortCache2 : Dictionary<string, int?>
    {
        public int? GetOrAdd(string id, SortEvalDelegate2 add)
        {
            int? result;
            if (!TryGetValue(id, out result))
            {
                // The mode flag is read when an id is first looked up, so ids already cached keep
                // the value computed under the earlier mode.
                result = add(TheGame.IsThapsterMode, id);
                Add(id, result);
            }
            return result;
        }

        public int? GetOrAdd(string id, SortEvalDelegate3 add)
        {
            int? result;
            if (!TryGetValue(id, out result))
            {
                result = add(id);
                Add(id, result);
            }
            return result;
        }
    }

    public class SortCacheString : Dictionary<string, string>
    {
        public string GetOrAdd(string id, SortEvalStringDelegate add)
        {
            string result;
            if (!TryGetValue(id, out result))
            {
                // The id is appended to the provider's string so two ids with the same value still
                // differ and break ties: with value V, ids a1 and b2 are cached as V+a1 and V+b2.
                result = add(id) + id;
                Add(id, result);
            }
            return result;
        }
    }

    /// <summary>
    /// Appends six choices, in this order, to whatever items the popup already holds, then selects
    /// the given value by its enum name.
    /// </summary>
    public static void SetupPopupList(UIPopupList popup, SongSorting select)
    {
        popup.items.Add(SongSorting.Default.ToString());
        popup.items.Add(SongSorting.Name.ToString());
        popup.items.Add(SongSorting.Price.ToString());
        popup.items.Add(SongSorting.Difficulty.ToString());
        popup.items.Add(SongSorting.Artist.ToString());
        popup.items.Add(SongSorting.Date.ToString());

        popup.selection = select.ToString();
    }

    /// <summary>
    /// Sorts the list in place; a SongSorting value without a case here leaves the list unchanged.
    /// isHomePage only matters for the Default order.
    /// </summary>
    public static void Sort(SongSorting sorting, List<string> filteredProductIds, bool isHomePage)
    {
        switch (sorting)
        {
            case SongSorting.Default:
                Default(filteredProductIds, isHomePage);
                break;
            case SongSorting.Difficulty:
                Difficulty(filteredProductIds);
                break;
            case SongSorting.Name:
                Name(filteredProductIds);
                break;
            case SongSorting.Price:
                Price(filteredProductIds);
                break;
            case SongSorting.PurchaseDate:
                PurchaseDate(filteredProductIds);
                break;
            case SongSorting.Date:
                ReleaseDate(filteredProductIds);
                break;
            case SongSorting.DateAndLock:
                ReleaseDateAndLock(filteredProductIds);
                break;
            case SongSorting.DateAndTopOrder:
                ReleaseDateAndTopOrder(filteredProductIds);
                break;
            case SongSorting.Rank:
                Rank(filteredProductIds);
                break;
            case SongSorting.Artist:
                Artist(filteredProductIds);
                break;
            case SongSorting.Free:
                Free(filteredProductIds);
                break;
            case SongSorting.FeaturedTopOrder:
                FeaturedTopOrder(filteredProductIds);
                break;
        }
    }
    
    /// <summary>
    /// Fewest stars first for the current lanes and difficulty: with 3 and 5 stars, 3 - 5 = -2 puts
    /// the 3-star song ahead.
    /// </summary>
    private static void Difficulty(List<string> filteredProductIds)
    {
        filteredProductIds.Sort((p1, p2) =>
        {
            var s1 = ProductsTable.Instance.GetStars(p1, TheGame.Lanes, TheGame.Difficulty);
            var s2 = ProductsTable.Instance.GetStars(p2, TheGame.Lanes, TheGame.Difficulty);
            return s1 - s2;
        });
    }

    /// <summary>
    /// Compares names by their first character in the range ก to ฮ, or by their first character
    /// when a name has none there; equal keys fall back to string.Compare on the whole names. A
    /// null or empty first name returns 1, so it sorts after the other. Example: with keys ข and ก
    /// the result is their positive code difference, so the name keyed on ก comes first.
    /// </summary>
    public static int ThaiNameSorting(string name1, string name2)
    {
        if (string.IsNullOrEmpty(name1)) return 1;
        if (string.IsNullOrEmpty(name2)) return -1;
        
        
        var sortableChar1 = name1[0];
        for (var i = 0; i < name1.Length; i++) {
            if (name1[i] >= 'ก' && name1[i] <= 'ฮ') {
                sortableChar1 = name1[i];
                break;
            }
        }

        var sortableChar2 = name2[0];
        for (var i = 0; i < name2.Length; i++) {
            if (name2[i] >= 'ก' && name2[i] <= 'ฮ') {
                sortableChar2 = name2[i];
                break;
            }
        }
        
        if(sortableChar1 == sortableChar2)
            return string.Compare(name1, name2);
        
        return sortableChar1 - sortableChar2;
    }
    
    private static void Name(List<string> filteredProductIds)
    {
        filteredProductIds.Sort(
            (p1, p2) =>
            {
                var n1 = ProductsTable.Instance.GetDisplayName(p1);
                var n2 = ProductsTable.Instance.GetDisplayName(p2);
                return ThaiNameSorting(n1, n2);
            }
        );
    }

    /// <summary>
    /// Groups by predicted play mode, then orders within a group: arcade modes by ArcadeOrder, Free
    /// by FreeOrder, and every other mode by release date plus id in descending string order.
    /// </summary>
    private static void Price(List<string> filteredProductIds)
    {
        filteredProductIds.Sort(
            (p1, p2) =>
            {
                var mode1 = PlayRequest.PredictPlayMode(p1);
                var mode2 = PlayRequest.PredictPlayMode(p2);
                // Different modes compare by rank alone: Free (0) against Pass (2) gives -2, so
                // the free song comes first.
                if(mode1 != mode2)
                    return PlayModeOrder(mode1) - PlayModeOrder(mode2);

                // split sorting for Arcade and Free
                if(mode1 == "Arcade" || mode1 == "DcArcade") return ArcadeOrder(p1, p2);
                else if(mode1 == "Free") return FreeOrder(p1, p2);

                // The id suffix keeps two songs with equal release dates from comparing equal.
                var d1 = ProductsTable.Instance.GetReleaseDate(p1)+p1;
                var d2 = ProductsTable.Instance.GetReleaseDate(p2)+p2;
                return d2.CompareTo(d1);
            });
    }
    
    private static void Free(List<string> filteredProductIds)
    {
        filteredProductIds.Sort(
            (p1, p2) =>
            {
                return FreeOrder(p1, p2);
            });
    }

    // arcade and dc arcade last, premium second and free must be first
    private static int PlayModeOrder(string playmode)
    {
        // Any mode string other than these three, including the arcade modes, gets rank 3 and
        // sorts last.
        if (playmode == "Free") return 0;
        else if (playmode == "Purchased") return 1;
        else if (playmode == "Pass") return 2;
        else return 3;
    }

    private static int ArcadeOrder(string p1, string p2)
    {
        // Songs for which IsAllowThapCoin is true come first, then ascending
        // GetDiscountedArcadeThapPoint.
        var o1 = ProductsTable.Instance.IsAllowThapCoin(p1) ? 0 : 1;
        var o2 = ProductsTable.Instance.IsAllowThapCoin(p2) ? 0 : 1;
        if(o1 != o2) return (o1 - o2);

        var d1 = ProductsTable.Instance.GetDiscountedArcadeThapPoint(p1);
        var d2 = ProductsTable.Instance.GetDiscountedArcadeThapPoint(p2);
        return d1 - d2;
    }

    // FSD must be on top
    private static int FreeOrder(string p1, string p2)
    {
        // Songs where Promotions.IsFSD is true lead; after that the larger free daily limit comes
        // first (d2 - d1), and equal limits fall back to release date plus id, descending.
        var o1 = Promotions.IsFSD(p1, false, false) ? 0 : 1;
        var o2 = Promotions.IsFSD(p2, false, false) ? 0 : 1;
        if(o1 != o2) return (o1 - o2);

        var d1 = ProductsTable.Instance.GetFreeDailyLimit(p1);
        var d2 = ProductsTable.Instance.GetFreeDailyLimit(p2);
        if(d1 == d2)
        {
            var date1 = ProductsTable.Instance.GetReleaseDate(p1)+p1;
            var date2 = ProductsTable.Instance.GetReleaseDate(p2)+p2;
            return date2.CompareTo(date1);
        }
        return d2 - d1;
    }

    /// <summary>
    /// On the home page orders by home section ascending, then songs with a top order before those
    /// without, then by top order ascending; pairs still tied, and every pair off the home page, go
    /// by release date plus id in descending string order.
    /// </summary>
    private static void Default(List<string> filteredProductIds, bool isHome)
    {

        // These caches live only for this call, so each id's section, top order and date are
        // fetched once per sort.
        SortCache cacheSection = new SortCache();
        SortCache2 cacheTopOrder = new SortCache2();
        SortCacheString cacheReleaseDate = new SortCacheString();

        filteredProductIds.Sort(
            (p1, p2) =>
            {
                if (isHome)
                {
                    var v1 = cacheSection.GetOrAdd(p1, p => PageNavigator.GetHomeSectionInt(p));
                    var v2 = cacheSection.GetOrAdd(p2, p => PageNavigator.GetHomeSectionInt(p));
                    if (v1 != v2)
                        return v1 - v2;
                
                    var d1 = cacheTopOrder.GetOrAdd(p1, (isThapster, id) => ProductsTable.Instance.GetTopOrder(isThapster, id));
                    var d2 = cacheTopOrder.GetOrAdd(p2, (isThapster, id) => ProductsTable.Instance.GetTopOrder(isThapster, id));

                    // A missing top order maps to 1 and a present one to 0, so songs with a value
                    // sort ahead: null against 4 gives 1 - 0 = 1.
                    int o1 = (d1.HasValue ? 0 : 1);
                    int o2 = (d2.HasValue ? 0 : 1);
                    if (o1 != o2)
                        return (o1 - o2);

                    // When neither song has a top order the pair falls through to the release-date
                    // key.
                    if (d1.HasValue && d2.HasValue)
                        return d1.Value - d2.Value;
                }
                
                var date1 = cacheReleaseDate.GetOrAdd(p1, p => ProductsTable.Instance.GetReleaseDate(p));
                var date2 = cacheReleaseDate.GetOrAdd(p2, p => ProductsTable.Instance.GetReleaseDate(p));
                return date2.CompareTo(date1);
            });
    }
    
    /// <summary>
    /// Orders by inventory purchase date string plus id, largest first.
    /// </summary>
    private static void PurchaseDate(List<string> filteredProductIds)
    {
        SortCacheString cache = new SortCacheString();

        filteredProductIds.Sort(
            (p1, p2) =>
            {
                var d1 = cache.GetOrAdd(p1, id => InventoryTable.Instance.GetPurchaseDate(id));
                var d2 = cache.GetOrAdd(p2, id => InventoryTable.Instance.GetPurchaseDate(id));
                return d2.CompareTo(d1);
            });
    }

    /// <summary>
    /// Release date string plus id, largest first.
    /// </summary>
    private static void ReleaseDate(List<string> filteredProductIds)
    {
        SortCacheString cache = new SortCacheString();

        filteredProductIds.Sort(
            (p1, p2) =>
            {
                var d1 = cache.GetOrAdd(p1, id => ProductsTable.Instance.GetReleaseDate(id));
                var d2 = cache.GetOrAdd(p2, id => ProductsTable.Instance.GetReleaseDate(id));
                return d2.CompareTo(d1);
            });
    }
    
    /// <summary>
    /// Unlocked songs first, by release date plus id descending; locked songs after them, by
    /// minimum level ascending.
    /// </summary>
    private static void ReleaseDateAndLock(List<string> filteredProductIds)
    {
        SortCacheString cache = new SortCacheString();
        SortCache cacheMinLv = new SortCache();

        filteredProductIds.Sort(
            (p1, p2) =>
            {
                // The lock check runs on every comparison and is not cached, unlike the level and
                // the date.
                var s1 = ProductLocker.IsLockedSong(p1, Lane.None, global::Difficulty.None) ? 1 : 0;
                var s2 = ProductLocker.IsLockedSong(p2, Lane.None, global::Difficulty.None) ? 1 : 0;
                if (s1 != s2)
                    return (s1 - s2);

                // The flags are equal here, so this branch means both songs are locked and only
                // their minimum levels matter.
                if (s1 == 1 && s2 == 1)
                {
                    var v1 = cacheMinLv.GetOrAdd(p1, id => ProductLocker.GetMinimumLevel(id));
                    var v2 = cacheMinLv.GetOrAdd(p2, id => ProductLocker.GetMinimumLevel(id));
                    return v1 - v2;
                }

                var d1 = cache.GetOrAdd(p1, id => ProductsTable.Instance.GetReleaseDate(id));
                var d2 = cache.GetOrAdd(p2, id => ProductsTable.Instance.GetReleaseDate(id));
                return d2.CompareTo(d1);
            });
    }
    
    /// <summary>
    /// Lowest current chart rank value first; each id's rank is cached for this call.
    /// </summary>
    private static void Rank(List<string> filteredProductIds)
    {
        SortCache cache = new SortCache();

        filteredProductIds.Sort(
            (p1, p2) =>
            {
                var r1 = cache.GetOrAdd(p1, id => TopChartTable.Instance.GetCurrentRank(id));
                var r2 = cache.GetOrAdd(p2, id => TopChartTable.Instance.GetCurrentRank(id));
                return r1 - r2;
            });
    }

    /// <summary>
    /// Resolves each product's artist id to a name and compares names with ThaiNameSorting; nothing
    /// is cached, so lookups repeat on every comparison.
    /// </summary>
    private static void Artist(List<string> filteredProductIds)
    {
        filteredProductIds.Sort(
            (p1, p2) =>
            {
                var a1 = ArtistsTable.Instance.GetArtistName(ProductsTable.Instance.GetArtistId(p1));
                var a2 = ArtistsTable.Instance.GetArtistName(ProductsTable.Instance.GetArtistId(p2));
                return ThaiNameSorting(a1, a2);
            });
    }

    /// <summary>
    /// Songs with a featured top order come first, ascending; songs without one compare equal, and
    /// since List.Sort is not stable their relative order is not preserved.
    /// </summary>
    private static void FeaturedTopOrder(List<string> filteredProductIds)
    {
        SortCache2 cacheTopOrder = new SortCache2();

        filteredProductIds.Sort(
            (p1, p2) =>
            {
                var d1 = cacheTopOrder.GetOrAdd(p1, id => ProductsTable.Instance.GetFeaturedTopOrder(id));
                var d2 = cacheTopOrder.GetOrAdd(p2, id => ProductsTable.Instance.GetFeaturedTopOrder(id));

                int o1 = (d1.HasValue ? 0 : 1);
                int o2 = (d2.HasValue ? 0 : 1);
                if (o1 != o2)
                    return (o1 - o2);

                if (d1.HasValue && d2.HasValue)
                    return d1.Value - d2.Value;

                return 0;
            });
    }

    /// <summary>
    /// Same top-order rule as the home-page branch of Default but without sections, falling back to
    /// release date plus id descending.
    /// </summary>
    private static void ReleaseDateAndTopOrder(List<string> filteredProductIds)
    {
        SortCache2 cacheTopOrder = new SortCache2();
        SortCacheString cacheReleaseDate = new SortCacheString();

        filteredProductIds.Sort(
            (p1, p2) =>
            {
                var d1 = cacheTopOrder.GetOrAdd(p1, (isThapster, id) => ProductsTable.Instance.GetTopOrder(isThapster, id));
                var d2 = cacheTopOrder.GetOrAdd(p2, (isThapster, id) => ProductsTable.Instance.GetTopOrder(isThapster, id));

                int t1 = (d1.HasValue ? 0 : 1);
                int t2 = (d2.HasValue ? 0 : 1);
                if (t1 != t2)
                    return (t1 - t2);

                if (d1.HasValue && d2.HasValue)
                    return d1.Value - d2.Value;

                var date1 = cacheReleaseDate.GetOrAdd(p1, id => ProductsTable.Instance.GetReleaseDate(id));
                var date2 = cacheReleaseDate.GetOrAdd(p2, id => ProductsTable.Instance.GetReleaseDate(id));
                return date2.CompareTo(date1);
            });
    }

}
