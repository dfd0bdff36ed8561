/*
 * Lazily loads a thumbnail once its renderer is visible: either a YouTube video's medium-quality
 * image fetched through UnityIO with a local cache path, or a graphic taken from a downloaded
 * level package. Load only records what to show; Update keeps calling TryLoad while the object is
 * visible and nothing has started, and DoLoad starts one of the two loads and sets the loading
 * indicators. The video path ends in LoadCallback, which removes this component; the level path
 * keeps the texture and transaction until OnDestroy releases them.
 */
using UnityEngine;
using Meldania.Extra;
using UnityEngine.UI;

public class YoutubeThumbnail : MonoBehaviour
{
    public UITexture thumbnailTexture;
    public UISprite loadingSprite;
    public GameObject background;
    public GameObject audioIcon;
    public RawImage image;
    public GameObject loadingObject;

    /// <summary>
    /// Set by Unity's visibility callbacks, which only fire when a Renderer is on this GameObject;
    /// public, so other code can also set it.
    /// </summary>
    public bool isVisible = false;

    /// <summary>
    /// Never cleared, so a Load call after a load has begun does not start a new one.
    /// </summary>
    private bool isLoadStarted = false;
    private string youtubeVideoId = null;
    private string productId = null;
    private string graphicsKey = null;

    private Texture2D iconTexture;
    private LevelDownloadTransaction downloadIcon;

    void OnBecameVisible()
    {
        isVisible = true;
    }

    void OnBecameInvisible()
    {
        isVisible = false;
    }

    void TryLoad()
    {
        if (!isVisible) return;
        if (isLoadStarted) return;
        // Needs either a video id, or both a product id and a graphics key.
        if (string.IsNullOrEmpty(youtubeVideoId) && (string.IsNullOrEmpty(graphicsKey) || string.IsNullOrEmpty(productId))) return;

        DoLoad();
    }

    void DoLoad()
    {
        if (!string.IsNullOrEmpty(youtubeVideoId))
        {
            isLoadStarted = true;

            // ui
            if (thumbnailTexture != null)
            {
                // Hides the texture and shows the spinner; loadingSprite is only touched when
                // thumbnailTexture is assigned.
                thumbnailTexture.gameObject.SetActive(false);
                loadingSprite.gameObject.SetActive(true);
            }

            if (loadingObject != null)
            {
                loadingObject.SetActive(true);
            }

            UnityIO.Load(new IOInstruction
            {
                absoluteUri = "https://i.ytimg.com/vi/" + youtubeVideoId + "/mqdefault.jpg",
                relativeCachePath = Youtube.GetRelativeCachePathRoot() + "/" + youtubeVideoId + "_mq.jpg",
                callback = LoadCallback,
            });
            // Video thumbnails hide the audio icon; level graphics show it.
            if (audioIcon != null)
            {
                audioIcon.SetActive(false);
            }
        } else if (!string.IsNullOrEmpty(graphicsKey) && !string.IsNullOrEmpty(productId)) {
            isLoadStarted = true;

            // ui
            if (thumbnailTexture != null)
            {
                loadingSprite.gameObject.SetActive(true);
                background.gameObject.SetActive(true);
            }

            if (loadingObject != null)
            {
                loadingObject.SetActive(true);
            }

            // The transaction is kept so OnDestroy can dispose or abort it.
            downloadIcon = LevelDownloader.Download(
                productId,
                t => {
                    // Only a successful download with a non-null graphic updates the UI; otherwise
                    // the loading indicators stay as they were.
                    if(t.IsSuccess) {
                        t.FinalizeDownload();
                        Texture2D tex = t.GetDownloadedGraphic(graphicsKey);
                        if(tex != null) {
                            iconTexture = tex;
                            if(thumbnailTexture != null)
                                thumbnailTexture.mainTexture = iconTexture;
                            if(image != null)
                                image.texture = iconTexture;
                            if(thumbnailTexture != null) {
                                loadingSprite.gameObject.SetActive(false);
                                thumbnailTexture.gameObject.SetActive(true);
                            }
                            if(loadingObject != null)
                                loadingObject.SetActive(false);
                        }
                    }
                },
                GameModeKeys.GetGraphicFileKey(graphicsKey)
            );

            if (audioIcon != null)
                audioIcon.SetActive(true);
        }
    }

    /// <summary>
    /// Clears the level fields so DoLoad takes the video branch.
    /// </summary>
    public void Load(string youtubeVideoId)
    {
        this.youtubeVideoId = youtubeVideoId;
        this.productId = null;
        this.graphicsKey = null;
    }

    /// <summary>
    /// Clears the video id, since DoLoad checks it first.
    /// </summary>
    public void Load(string productId, string graphicsKey)
    {
        this.youtubeVideoId = null;
        this.productId = productId;
        this.graphicsKey = graphicsKey;
    }

    void LoadCallback(IOJob job)
    {
        if (job.IsDoneSuccess)
        {
            var jobTargetAsset = (job.Asset as WWW);
            // textureNonReadable gives a texture whose pixels scripts cannot read back.
            var texture = jobTargetAsset.textureNonReadable;
            if (thumbnailTexture != null)
            {
                thumbnailTexture.mainTexture = texture;
                thumbnailTexture.gameObject.SetActive(true);
                loadingSprite.gameObject.SetActive(false);
            }

            if (image != null)
            {
                image.texture = texture;                
            }

            if (loadingObject != null)
            {
                loadingObject.SetActive(false);
            }
        }
        else if (job.IsDoneFailure)
        {
            if (thumbnailTexture != null)
            {
                // A failed download shows Unity's built-in black texture in place of the spinner.
                thumbnailTexture.mainTexture = Texture2D.blackTexture;
                thumbnailTexture.gameObject.SetActive(true);
                loadingSprite.gameObject.SetActive(false);
            }
            
            if (loadingObject != null)
            {
                loadingObject.SetActive(false);
            }
        }
        // Removes only this component, not its GameObject, which also ends the Update polling.
        Destroy(this);
    }

    /// <summary>
    /// Starts with texture, spinner and loading object hidden until a load begins.
    /// </summary>
    void Awake()
    {
        // ui
        if (thumbnailTexture != null)
        {
            thumbnailTexture.gameObject.SetActive(false);
            loadingSprite.gameObject.SetActive(false);
        }

        if (loadingObject != null)
        {
            loadingObject.SetActive(false);
        }
    }

    void Update()
    {
        if (isVisible && !isLoadStarted)
        {
            TryLoad();
        }
    }
    
    void OnDestroy()
    {
        // Destroys the texture taken from the level download along with this component.
        if(iconTexture != null) {
            Destroy(iconTexture);
            iconTexture = null;
        }
        if (downloadIcon != null) {
            // A finished transaction is disposed once; an unfinished one is aborted.
            if (downloadIcon.IsDone) {
                if (!downloadIcon.IsDisposed)
                    downloadIcon.Dispose();
            } else {
                downloadIcon.Abort();
            }
        }
    }
}
