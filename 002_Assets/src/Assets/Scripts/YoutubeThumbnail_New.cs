/// <summary>
/// Fills a product thumbnail: SetUp stores the product id, refreshes its playability, and loads
/// either the background YouTube video image or the product's own art through the attached
/// YoutubeThumbnail component, then shows the VIP badge where one exists.
/// </summary>
public class YoutubeThumbnail_New : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject lockSong;
    public UnityEngine.UI.RawImage thumbnail;
    public UnityEngine.GameObject vipIcon;
    public UnityEngine.GameObject audioIcon;

    private YoutubeThumbnail youtubeThumbnail;
    private UnityEngine.UI.AspectRatioFitter ratio;

    private bool isSongLockedByLevel;

	private bool isVip;
    private string productId;
    private bool requireLike;
    private bool requireConnect;
    private bool requireReview;
    private bool requireRetargeting;
    private string retargetingAppId;
    private string retargetingAppName;
    private string requireLikeId;
    private bool playable;
    private string youtubeId;
    public UnityEngine.UI.Text songName;
    public UnityEngine.UI.Text lockLevel;

    private int minimumLevel;
	
    /// <summary>
    /// Requires a YoutubeThumbnail component on the same GameObject. Refresh runs first, so
    /// playable is set before any image loads.
    /// </summary>
    public void SetUp(string productId)
    {
        this.productId = productId;
        this.Refresh();

        this.youtubeThumbnail = this.gameObject.GetComponent<YoutubeThumbnail>();

        youtubeId = ProductsTable.Instance.GetBackgroundYouTubeVideoId(productId);
        if (string.IsNullOrEmpty(youtubeId))
        {
            string fileType = string.Empty;
            // Level products ask for their "icon" file, and other types pass an empty file type.
            if (ProductsTable.Instance.GetProductType(productId) == "Level")
            {
                fileType = "icon";
            }
            this.youtubeThumbnail.Load(productId, fileType);

            this.youtubeThumbnail.isVisible = true;

            // Product art is forced to a square aspect when a ratio fitter is set, and the audio
            // icon marks tiles without video.
            if (this.ratio != null)
            {
                this.ratio.aspectRatio = 1f;
            }
            if (this.audioIcon != null)
            {
                this.audioIcon.SetActive(true);
            }
        }
        else
        {
            this.youtubeThumbnail.Load(youtubeId);
            this.youtubeThumbnail.isVisible = true;
            if (this.audioIcon != null)
            {
                this.audioIcon.SetActive(false);
            }
        }

        if(this.vipIcon != null){
			isVip = ProductsTable.Instance.IsVIP(productId);
			vipIcon.SetActive(isVip);
		}

    }
	
    public void Refresh()
	{
		bool isHorizontalPlayable = ProductsTable.Instance.IsValidToPlay(false, productId);
		bool isVerticalPlayable = ProductsTable.Instance.IsValidToPlay(true, productId);
		
		playable = false;
		if (isHorizontalPlayable || isVerticalPlayable)
		{
			// A product counts as playable only if at least one orientation is valid and it has a
			// sequence file for the current mode and difficulty.
			if (ProductsTable.Instance.HasAttribute(productId, GameModeKeys.GetSequenceFileKey(TheGame.Mode, TheGame.Difficulty)))
			{
				playable = true;
			}
			
		}
    }
}
