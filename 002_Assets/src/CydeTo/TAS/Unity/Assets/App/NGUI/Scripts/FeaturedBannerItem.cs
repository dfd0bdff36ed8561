/*
 * Rebuilds a row of toggle points by cloning a template and selects one by index; SetUp must run
 * first so that ids "0" to size-1 exist for MoveTo.
 */
using UnityEngine;

public class FeaturedBannerItem : MonoBehaviour {

	public GameObject point_ori;
	public UIGrid grid;
	public Transform content;
	public NGUIToggleGroup group;

	public void SetUp (int size) {
		group.ClearList ();
		group.SelectItem (null);

		// Walks backward because destroying a child shifts the later indices, and keeps the
		// template so it can be cloned again.
		for (int c = content.childCount - 1; c >= 0; c--) {
			Transform child = content.GetChild (c);
			if(child.gameObject != point_ori)
			{
				DestroyImmediate( child.gameObject );
			}
		}
		for (int i = 0; i < size; i++) {
			GameObject point = (GameObject)GameObject.Instantiate (point_ori);
			point.SetActive (true);
			point.transform.SetParent (content, false);
			NGUIToggle item = point.GetComponentInChildren<NGUIToggle> ();
			item.id = i +"";
		}
		grid.Reposition ();
		group.SelectFirstItem ();
	}
	
	public void MoveTo (int index) {
		group.SelectItem (index +"");
	}
}
