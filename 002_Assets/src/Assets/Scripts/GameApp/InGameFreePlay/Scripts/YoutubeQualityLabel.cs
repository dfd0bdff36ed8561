/*
 * Shows a quality preset's key as the resolution text and enables the HD label only for presets
 * flagged as HD.
 */
using UnityEngine;

public class YoutubeQualityLabel : MonoBehaviour
{
	public UILabel resolution;
	public UILabel hd;

	public void Set(YoutubeQualityPreset quality)
	{
		this.resolution.text = quality.key;
		this.hd.enabled = quality.isHd;
	}
}
