/*
 * Pages the lister's filtered products twelve at a time and enqueues the current page into the
 * lister. Sync counts the qualifying products, adds a leading home page when any product has a
 * home section, restores the statically cached page and fills it. The navigation methods clear the
 * lister, move CurrentPage and refill. Sync must run before navigating, since it sets TotalPages
 * and HasHomePage.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class PageNavigator : MonoBehaviour {

	const int itemsPerPage = 12;
	/// <summary>
	/// Static, so the last page outlives this object; it is written in OnDestroy and read in Sync.
	/// </summary>
	static int cacheLastPage = 0;
	public GameObject pageRoot;
	public GameObject page;
	public GameObject previous;
	public GameObject next;
	public GameObject bottomNavigate;
	public GameObject bottomPrevious;
	public GameObject bottomNext;
	public GameObject bottomFirst;
	public GameObject bottomLast;

	public ProductControlLister lister;
	public UILabel pageLabel;
	public UISprite nextArrow;
	public UISprite previousArrow;
	public bool HasHomePage { get; private set; }
	public int CurrentPageProductCount { get; private set; }

	public int TotalPages { get; private set; }
	public int CurrentPage { get; private set; }

	public bool HasNext { get { return CurrentPage < TotalPages - 1;} }
	public bool HasPrevious { get { return CurrentPage > 0;} }
	public bool HasFirst { get { return CurrentPage != 0; }}
	public bool HasLast { get { return CurrentPage != TotalPages - 1;} }

	public void SaveCurrentPageCache()
	{
		cacheLastPage = CurrentPage;
	}

	public static void ClearCurrentPageCache()
	{
		cacheLastPage = 0;
	}
	
	void OnDestroy()
	{
		SaveCurrentPageCache();
	}
	
	/// <summary>
	/// Returns the first match in a fixed priority, checking both variants of each flag, so a
	/// product that is both new and featured is NewRelease.
	/// </summary>
	public static ProductSectionType GetHomeSection(string productId)
	{
		if (ProductsTable.Instance.IsComingSoon(false, productId) || ProductsTable.Instance.IsComingSoon(true, productId))
		{
			return ProductSectionType.ComingSoon;
		}
		
		if (ProductsTable.Instance.IsNew(false, productId) || ProductsTable.Instance.IsNew(true, productId))
		{
			return ProductSectionType.NewRelease;
		}
		
		if (Promotions.IsWLS(productId))
		{
			return ProductSectionType.WLS;
		}
		
		if (Promotions.IsFSD(productId))
		{
			return ProductSectionType.FSD;
		}
		
		if (Promotions.IsFSW(productId))
		{
			return ProductSectionType.FSW;
		}
		
		if (ProductsTable.Instance.IsFeatured(false, productId) || ProductsTable.Instance.IsFeatured(true, productId))
		{
			return ProductSectionType.Featured;
		}
		
		return ProductSectionType.None;
	}
	
	public static int GetHomeSectionInt(string productId)
	{
		return (int)GetHomeSection(productId);
	}
	
	bool IsHome(string productId)
	{
		ProductSectionType type;
		return IsHome(productId, out type);
	}
	
	public bool IsHome(string productId, out ProductSectionType section )
	{
		if (!lister.HasHomePage) {
			section = ProductSectionType.None;
			return false;
		}
		
		section = GetHomeSection(productId);
		return (section != ProductSectionType.None);
	}
	
	public void Sync()
	{
		HasHomePage = false;
		var productIds = lister.filteredProductIds;
		
		int count = 0;
		
		// Home products only set the flag. Other products count when they have the sequence key
		// for the current mode and difficulty and are not coming soon, though the false variant of
		// coming soon is allowed in Classic.
		foreach (var id in productIds)
		{
			if (IsHome(id))
			{
				HasHomePage = true;
			}
			else if (ProductsTable.Instance.HasAttribute(id, GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty )) && !ProductsTable.Instance.IsComingSoon(true, id))
			{
				if(!ProductsTable.Instance.IsComingSoon(false, id) || TheGame.GameMode == TheGameMode.Classic)
				{
					count ++;
				}
			}
		}
		
		// For example, 25 counted products give ceil(25/12) = 3 pages, plus one for a home page;
		// with no products and no home page the total is zero.
		TotalPages = Mathf.CeilToInt(count/12f);
		
		if (HasHomePage)
			TotalPages += 1;
		
		
		// A cached page beyond the new total falls back to page 0.
		CurrentPage = (cacheLastPage < TotalPages ? cacheLastPage : 0);
		UpdateItems();
	}
	
	void UpdateItems()
	{
		CurrentPageProductCount = 0;
		
		var productIds = lister.filteredProductIds;
		
		if(lister.HasHomePage) //if there's a home page, for pager we'll need to skip it
		{
			// Home products never consume skip, so with a home page at index 0, page 2 skips
			// (2-1)*12 = 12 non-home products.
			int skip = CurrentPage * itemsPerPage;

			if(HasHomePage)
				skip -= itemsPerPage;
		
			foreach (var id in productIds)
			{
				// Page 0 of a home layout enqueues only home products, each with its own section,
				// and has no 12-item cap.
				if (HasHomePage && CurrentPage == 0)
				{
					ProductSectionType section;
					if (IsHome(id, out section))
					{	
						CurrentPageProductCount ++;
						lister.EnqueueShow(id, section);
					}
				}
				else if (!IsHome(id))
				{
					if (skip > 0)
					{
						skip--;
						continue;
					}
				
					lister.EnqueueShow(id, ProductSectionType.Custom, lister.FilterName + " " + PageString);
					CurrentPageProductCount ++;
				
					if (CurrentPageProductCount == itemsPerPage)
						break;
				}
			}
			
		}
		else
		{
			// Without a home layout, page n starts at item n*12, so page 1 begins at the 13th
			// product.
			int skip = CurrentPage * itemsPerPage;
			
			foreach (var id in productIds)
			{
				if (skip > 0)
				{
					skip--;
					continue;
				}

				// A search keyword titles items as search results and adds the page text only when
				// there is more than one page; otherwise page 0 has no title.
				if(!string.IsNullOrEmpty(lister.CurrentSearchKeyword)){
					string sectionTitle = Locale.Strings.songSelectScreenSection_searchResult + " \"" + lister.CurrentSearchKeyword +"\"";
					if(TotalPages > 1)
						sectionTitle += " "+PageString;
					lister.EnqueueShow(id, ProductSectionType.Custom, sectionTitle);
				} else
				if(CurrentPage == 0){
					lister.EnqueueShow(id, ProductSectionType.None);
				} else {
					lister.EnqueueShow(id, ProductSectionType.Custom, lister.FilterName + " " + PageString);
				}
				
				CurrentPageProductCount ++;
				
				if (CurrentPageProductCount == itemsPerPage)
					break;
			}
		}
		
		UpdatePageLabel();
	}
	
	/// <summary>
	/// Shows the 1-based page over the total with NGUI colour tags, so page index 0 of 3 reads 1 /
	/// 3.
	/// </summary>
	string PageString {
		get {
			return ("[FFE87C]" + (CurrentPage + 1) + " [FFFFFF]/ " + TotalPages);
		}
	}

	void UpdatePageLabel()
	{
		pageLabel.text = PageString;

		if (TotalPages > 0) {
			pageRoot.SetActive(true);
			page.SetActive(true);

			// Both arrows share one sprite and switch to the gray one when that direction is
			// unavailable.
			if(HasPrevious) 
			{
				previousArrow.spriteName = "icon_next";
			}
			else
			{
				previousArrow.spriteName = "icon_next_gray";
			}

			if(HasNext) 
			{
				nextArrow.spriteName = "icon_next";
			}
			else
			{
				nextArrow.spriteName = "icon_next_gray";
			}

			bottomPrevious.SetActive(HasPrevious);
			bottomNext.SetActive(HasNext);
			bottomFirst.SetActive(HasFirst);
			bottomLast.SetActive(HasLast);
		}
		else 
		{
			pageRoot.SetActive(false);
			bottomPrevious.SetActive(false);
		}

	}
	
	/// <summary>
	/// Each move returns at a boundary, and clears the lister before refilling so the previous
	/// page's items do not stay.
	/// </summary>
	public void Next()
	{
		if (!HasNext)
			return;
		
		
		lister.Clear();
		CurrentPage ++;
		UpdateItems();
	}
		
	public void Previous()
	{
		if (!HasPrevious)
			return;
		
		lister.Clear();
		CurrentPage --;
		UpdateItems();
	}

	public void First()
	{
		if (!HasFirst)
			return;
		
		lister.Clear();
		CurrentPage = 0;
		UpdateItems();
	}
	
	public void Last()
	{
		if (!HasLast)
			return;
		
		lister.Clear();
		CurrentPage = TotalPages-1;
		UpdateItems();
	}
	

	/// <summary>
	/// Refills the current page without recounting; page totals change only in Sync.
	/// </summary>
	public void Refresh()
	{
		lister.Clear();
		UpdateItems();
	}
	
	public static void TryRefresh()
	{
		PageNavigator pageNavigator = FindObjectOfType<PageNavigator>();
		
		if (pageNavigator != null)
			pageNavigator.Refresh();
	}
}
