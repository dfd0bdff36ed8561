/*
 * Shows or hides the library panel by switching its GameObject's active state.
 */
using UnityEngine;

public class SongSelectLibraryPanel : MonoBehaviour {
    public void Show() {
        this.gameObject.SetActive(true);
    }

    public void Hide() {
        this.gameObject.SetActive(false);
    }
}
