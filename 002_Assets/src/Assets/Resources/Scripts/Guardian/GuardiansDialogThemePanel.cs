/*
 * Shows a theme's name and screenshot, and skips the update when the given theme has the same Id
 * as the one already shown.
 */
using UnityEngine;

public class GuardiansDialogThemePanel : MonoBehaviour
{
	public UILabel themeNameLabel;
	public GuardiansDialogThemeScreenshot screenshot;

	Theme theme;
    
    public void SetTheme(Theme theme) {
    	if (this.theme.Id == theme.Id) return;
    	themeNameLabel.text = theme.Name;
    	screenshot.SetTheme(theme);
    	this.theme = theme;
    }
}
