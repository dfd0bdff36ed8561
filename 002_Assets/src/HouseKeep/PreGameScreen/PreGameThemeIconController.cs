/*
 * Shows the last selected theme's icon once, at Start.
 */
using UnityEngine;

public class PreGameThemeIconController : MonoBehaviour {

    public ProductIcon icon;
    
    void Start () {
        icon.Set(UserTheme.LastSelectedTheme);
    }
	
}
