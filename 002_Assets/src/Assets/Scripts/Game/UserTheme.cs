/*
 * Persists the chosen theme id in player preferences. When read, it falls back to the first
 * default skin if nothing is stored or the stored theme is no longer usable, and it may return
 * null.
 */
using UnityEngine;

public static class UserTheme
{
	public static string LastSelectedTheme
	{
		get
		{
			string lastSelectedTheme = PlayerPrefSettings.WrapGetString("LastSelectedTheme", null);
			if (!string.IsNullOrEmpty(lastSelectedTheme))
			{
				if(!Theme.Get(lastSelectedTheme).IsUsable)
				{
					lastSelectedTheme = null;
				}
			}
			if(string.IsNullOrEmpty(lastSelectedTheme))
			{
				var defSkins = ProductsTable.Instance.GetDefaultSkins();
				if(defSkins != null && defSkins.Length > 0)
				{
					lastSelectedTheme = defSkins[0];
				}
			}

			return lastSelectedTheme;
		}
		set
		{
			PlayerPrefSettings.WrapSetString("LastSelectedTheme", value);
		}
	}
}
