/*
 * Fills a table with link badges for a product: a YouTube badge when it has a video id, and one
 * Facebook badge. The artist's page is preferred and the label's page is used only when there is
 * no artist page. Every badge is instantiated from a prefab, parented to the table and reset to
 * zero local position and unit scale. The table is then repositioned and the badge component is
 * returned so the caller can configure it.
 */
using UnityEngine;
using System;

public class SongBadges : MonoBehaviour
{
	public GameObject	facebookBadgePrefab;
	public GameObject	itunesBadgePrefab;
	public GameObject	youtubeBadgePrefab;
	
	public UITable	table;
	

	public void Setup(string productId)
	{
		if (!String.IsNullOrEmpty(ProductsTable.Instance.GetYouTubeVideoId(productId)))
		{
			// The badge names "2", "3" and "4" fix their order among the table's children.
			var youTube = CreateYouTubeBadge("2");
			youTube.Setup(productId);
		}
		
		// Only one Facebook badge is created, and the music label is used only when the artist fan
		// page is empty.
		if (!String.IsNullOrEmpty(ProductsTable.Instance.GetArtistFanPage(productId)))
		{
			var fbBadge = CreateFacebookBadge("3");
			fbBadge.SetArtistFanpage(productId);
		}
		else if (!String.IsNullOrEmpty(ProductsTable.Instance.GetMusicLabelFanPage(productId)))
		{
			var fbBadge = CreateFacebookBadge("4");
			fbBadge.SetMusicLabelFanpage(productId);
		}
	}
	
	FacebookBadge CreateFacebookBadge(string name)
	{
		var go = GameObject.Instantiate(facebookBadgePrefab) as GameObject;
		go.name = name;
		go.transform.parent = table.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		// Reposition runs right after parenting, before the caller fills in the badge's content.
		table.Reposition();
		return go.GetComponent<FacebookBadge>();
	}
	
	iTunesBadge CreateITunesBadge(string name)
	{
		var go = GameObject.Instantiate(itunesBadgePrefab) as GameObject;
		go.name = name;
		go.transform.parent = table.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		table.Reposition();
		return go.GetComponent<iTunesBadge>();
	}
	
	YouTubeBadge CreateYouTubeBadge(string name)
	{
		var go = GameObject.Instantiate(youtubeBadgePrefab) as GameObject;
		go.name = name;
		go.transform.parent = table.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		table.Reposition();
		return go.GetComponent<YouTubeBadge>();
	}
	
	
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
