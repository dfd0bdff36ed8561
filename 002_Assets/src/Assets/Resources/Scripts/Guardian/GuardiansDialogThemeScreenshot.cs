/*
 * Shows a theme's screenshot in a texture, downloading it for each theme and showing a loading
 * object in the meantime. Each SetTheme first releases the previous texture and aborts any pending
 * download, and OnDestroy does the same, so only one download is tracked at a time.
 */
using UnityEngine;

public class GuardiansDialogThemeScreenshot : MonoBehaviour
{
    public UITexture texture;
    public GameObject loading;
    LevelDownloadTransaction downloadScreenshot;
    Texture2D texture2d;

    void Awake() {
        texture.mainTexture = Texture2D.blackTexture;
        loading.SetActive(false);
    }

    public void SetTheme(Theme theme) {
        DisposePrevious();

        loading.SetActive(true);
        // Only the graphic under the screenshot key is requested.
        downloadScreenshot = LevelDownloader.Download(theme.Id, delegate(LevelDownloadTransaction t) {
            if (t.IsSuccess) {
                t.FinalizeDownload();
                texture2d = t.GetDownloadedGraphic("skinscreenshot");
                // If the graphic is missing, the black texture set by DisposePrevious stays in
                // place.
                if (texture2d != null) {
                    texture.mainTexture = texture2d;
                }
            }
            // Only the current download clears the field and hides the loading object, so a
            // callback from an older transaction leaves the newer one's state alone.
            if (downloadScreenshot == t) {
                downloadScreenshot = null;
                loading.SetActive(false);
            }
            return;
        }, new string[] { GameModeKeys.GetGraphicFileKey("skinscreenshot") });
    }

    private void DisposePrevious() {
        texture.mainTexture = Texture2D.blackTexture;
        if (texture2d != null) {
            Destroy(texture2d);
            texture2d = null;
        }
        if (downloadScreenshot != null) {
            downloadScreenshot.Abort();
            downloadScreenshot = null;
        }
    }

    private void OnDestroy() {
        DisposePrevious();
    }
}
