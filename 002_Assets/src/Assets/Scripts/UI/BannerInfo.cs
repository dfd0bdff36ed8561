using System;
using UnityEngine;

// A banner of the featured carousel: its id (logged on click) and picture.
[Serializable]
public class BannerInfo
{
	public string id;
	public Texture2D texture;
}
