/*
 * Builds one banner per EventData by cloning the bannerItem template under the grid and handing it
 * that data, then repositions the grid once after all are added.
 */
using UnityEngine;
using System.Collections.Generic;

public class BannerControl : MonoBehaviour {

	public UIGrid table;
	public GameObject bannerItem;

	public void ShowBanner (List<EventData> data) {
		foreach (EventData eventData in data) {
			AddItem (eventData);
		}
		table.Reposition ();
	}

	void AddItem (EventData data) {
		GameObject go = Instantiate (bannerItem) as GameObject;
		go.transform.SetParent(table.transform, false);
		go.transform.localPosition = Vector3.zero;
		BannerItemControl cont = go.GetComponent<BannerItemControl> ();
		cont.SetUp (data);
		go.SetActive (true);
	}
}
