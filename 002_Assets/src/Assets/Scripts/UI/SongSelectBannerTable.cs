/*
 * Runs a looping banner carousel built from two sprites in a table. ScrollNext raises targetIndex,
 * and Update slides the table one banner width toward it. When a full width is crossed, Update
 * shifts index, swaps the two textures and snaps the table back to 0, so the two sprites can show
 * any number of banners. Auto-advance is scheduled with Invoke every delay seconds and cancelled
 * while the user drags. currentIndex drives the page indicator.
 */
using UnityEngine;
using System.Linq;

public class SongSelectBannerTable : MonoBehaviour
{
    public UITable table;
    public SongSelectBanner primary;
    public SongSelectBanner secondary;
    public UIDragObject bannerItemDrag;
    public GameObject offset;

    public BannerInfo[] bannerInfo;
    int secondaryPosition = 0;
    public Texture2D[] bannerTextures;
    FeaturedBannerItem featuredBannerItem;
    bool isNeedReposition = false;
    
    /// <summary>
    /// index is the banner the table has reached; targetIndex is the banner asked for. Update
    /// slides the table while they differ.
    /// </summary>
    int index = 0;
    int targetIndex = 0;
    public int currentIndex = 0;

    /// <summary>
    /// Seconds between automatic advances.
    /// </summary>
    float delay = 5;

    void Awake()
    {
        if (bannerTextures != null && bannerTextures.Length > 0)
        {
            primary.SetTexture(bannerTextures[0]);
            // With a single texture, the modulo makes the secondary sprite show it too.
            secondary.SetTexture(bannerTextures[1 % bannerTextures.Length]);
        }
        Invoke("ScrollNext", delay);
    }

    /// <summary>
    /// currentIndex is kept, so the same banner stays in place when the set of banners is replaced.
    /// The table is repositioned on the next Update.
    /// </summary>
    public void SetUp(BannerInfo[] info)
    {
        this.bannerInfo = info;
        int count = bannerInfo.Length;
        Texture2D[] textureArray = new Texture2D[count];
        for (int i = 0; i < count; i++)
        {
            textureArray[i] = bannerInfo[i].texture;
        }
        bannerTextures = textureArray;
        if (count > 0)
        {
            primary.SetTexture(bannerTextures[currentIndex % count]);
            secondary.SetTexture(bannerTextures[(currentIndex + 1) % count]);
        }
        isNeedReposition = true;
    }

    /// <summary>
    /// Depends on bannerInfo already being set by SetUp, because the indicator is sized from its
    /// length.
    /// </summary>
    public void SetShowIndex(FeaturedBannerItem bannerItem)
    {
        this.featuredBannerItem = bannerItem;
        featuredBannerItem.SetUp(bannerInfo.Length);
        isNeedReposition = true;
    }

    bool allowClick = false;
    /// <summary>
    /// Analytics are sent only while the carousel is at rest. The message box is shown either way,
    /// and OK advances to the next banner.
    /// </summary>
    public void OnClick()
    {
        if (allowClick)
        {
            MeldaniaAnalyticsTagManager.TrackEventSongSelectionScreen("click banner", bannerInfo[currentIndex].id);
        }

        MsgBox.OK("Banner " + currentIndex, "Banner Name : " + bannerInfo[currentIndex].id, () => {
            ScrollNext();
        });
    }

    void ScrollNext()
    {
        targetIndex++;
    }

    void ScrollPrevious()
    {
        targetIndex--;
    }

    void Update()
    {
        if (bannerTextures == null || bannerTextures.Length <= 0) 
        {
            return;
        }


        // +1 when the table sits left of 0, which means it is moving forward; -1 when it sits
        // right of 0; 0 when it is centred.
        float diffX = (table.transform.localPosition.x == 0 )? 0: -Mathf.Sign(table.transform.localPosition.x );
        if (featuredBannerItem != null && featuredBannerItem.group.GetSelectingToggleId() != currentIndex + string.Empty)
        {
            featuredBannerItem.MoveTo(this.currentIndex);
        }

		if( !bannerItemDrag.IsDragging ){


			if(  index <  targetIndex ||  index == targetIndex && diffX > 0 )
			{
				Vector3 bannerPos = table.transform.localPosition;
				// Speed is min(500, width - |x| + 30) × 5 per second. Example: width 400 at x =
				// -100 gives 330 × 5 = 1650 units/s. The speed drops as the slide nears its end
				// but never goes below 150 units/s.
				bannerPos.x -= Mathf.Min(500 , primary.transform.localScale.x - Mathf.Abs(bannerPos.x ) + 30) * Time.smoothDeltaTime*5;
				

				if( bannerPos.x <= -primary.transform.localScale.x ){
					bannerPos.x = -primary.transform.localScale.x;
					// The next automatic advance is scheduled only when a slide completes.
					Invoke("ScrollNext", delay);
				}

				table.transform.localPosition = bannerPos;
				allowClick = false;
			}
			else if( index >  targetIndex || index == targetIndex && diffX < 0 )
			{
				Vector3 bannerPos = table.transform.localPosition;
				bannerPos.x += Mathf.Min(500 , primary.transform.localScale.x - Mathf.Abs(bannerPos.x) + 30) * Time.smoothDeltaTime*5;
				
	
				if( bannerPos.x >= primary.transform.localScale.x ){
					bannerPos.x = primary.transform.localScale.x;

					Invoke("ScrollNext", delay);
				}
	
				table.transform.localPosition = bannerPos;
				allowClick = false;
			}                                              
			else
			{
				// Clicks count only when the table is at rest.
				allowClick = true;
			}

		}
		else
		{
			// A drag cancels any pending automatic advance.
			CancelInvoke();
		}

        // Moving forward: the offset is 0, so the secondary banner sits to the right. Example with
        // 3 banners and index 4: i = 1, so the primary shows banner 1 and the secondary banner 2.
        // The modulo turns -width back into 0.
        if (diffX > 0)
        {
            secondaryPosition = 1;
            Vector3 offsetPos = offset.transform.localPosition;
            offsetPos.x = 0;
            offset.transform.localPosition = offsetPos;

            Vector3 bannerPos = table.transform.localPosition;
            if (bannerPos.x <= -primary.transform.localScale.x )
            {
                index ++;
                targetIndex = index;
            }


            int i = index % bannerTextures.Length;
            // C# % keeps the sign of index, so negative results are wrapped into range.
            if (i < 0)
            {
                i += bannerTextures.Length;
            }            
         
            this.currentIndex = i % this.bannerTextures.Length;
            this.primary.SetTexture(this.bannerTextures[i % this.bannerTextures.Length]);
            this.secondary.SetTexture(this.bannerTextures[(i + 1) % this.bannerTextures.Length]);
            bannerPos.x = bannerPos.x % primary.transform.localScale.x;
            table.transform.localPosition = bannerPos;
        }
        else if (diffX < 0)
        {
            secondaryPosition = -1;
            Vector3 offsetPos = offset.transform.localPosition;
            offsetPos.x = -primary.transform.localScale.x;
            offset.transform.localPosition = offsetPos;

            Vector3 bannerPos = table.transform.localPosition;
            if (bannerPos.x >= primary.transform.localScale.x )
            {
                index--;
                targetIndex = index;
            }




            int i = index % bannerTextures.Length;
            i -= 1;
            if (i < 0)
            {
                i += bannerTextures.Length;
            }

            this.currentIndex = (i + 1) % this.bannerTextures.Length;
            this.primary.SetTexture(this.bannerTextures[i % this.bannerTextures.Length]);
            this.secondary.SetTexture(this.bannerTextures[(i + 1) % this.bannerTextures.Length]);
            bannerPos.x = bannerPos.x % primary.transform.localScale.x;
            table.transform.localPosition = bannerPos;
        }

        // The table is repositioned once after SetUp or SetShowIndex changes its content.
        if (isNeedReposition) 
        {
            table.Reposition();
            isNeedReposition = false;
        }
    }
}
