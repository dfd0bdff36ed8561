/*
 * Draws one horizontal beat line as a scaled sprite with optional labels. The bar's kind comes
 * from its beat index and sets its thickness, its color and which labels remain. Width and
 * highlight are recomputed through UpdateTexture whenever the lane count, lane width, highlight or
 * beat index changes.
 */
using UnityEngine;

public class LayoutVisualizerBar : MonoBehaviour {
    public UISprite sprite;
    public UILabel bigLabel;
    public UILabel smallLabel;

    public float mainBeatThickness;
    public float regularBeatThickness;
    public float subBeatThickness;

    public Color mainBeatColor;
    public Color regularBeatColor;
    public Color subBeatColor;


    int lanes;
    float laneWidth;

    /// <summary>
    /// Beat position, possibly fractional; LayoutVisualizerBars reads it for culling and
    /// highlighting.
    /// </summary>
    [System.NonSerialized]
    public float beatIndex;

    [System.NonSerialized]
    public LayoutVisualizerBars.LayoutVisualizerBarType barType;

    bool highLightOn = false;

    void Awake () {
        sprite.depth = 1;
    }

    /// <summary>
    /// Width spans all lanes, e.g. 4 lanes of 50 give 200, and main beats are 10 wider at 210; a
    /// highlight adds 20 to the thickness of any kind.
    /// </summary>
    void UpdateTexture () {
        Vector3 scale = sprite.transform.localScale;
        scale.x = lanes * laneWidth;
        if (barType == LayoutVisualizerBars.LayoutVisualizerBarType.MainBeat) {
            scale.x += 10;
            scale.y = mainBeatThickness;

            sprite.color = mainBeatColor;
        }
        else if (barType == LayoutVisualizerBars.LayoutVisualizerBarType.RegularBeat) {
            scale.y = regularBeatThickness;

            sprite.color = regularBeatColor;
        }
        else if (barType == LayoutVisualizerBars.LayoutVisualizerBarType.SubBeat) {
            scale.y = subBeatThickness;

            sprite.color = subBeatColor;
        }

        if (highLightOn) {
            scale.y += 20;
        }

        sprite.transform.localScale = scale;
    }

    void UpdateLabel () {
        // Labels are destroyed rather than hidden: negative beats and sub beats keep none, and
        // regular beats keep only the small one.
        if (beatIndex < 0) {
            GameObject.Destroy (bigLabel.gameObject);
            GameObject.Destroy (smallLabel.gameObject);
        }
        else if (barType == LayoutVisualizerBars.LayoutVisualizerBarType.MainBeat) {
            // Main beats show a group number, e.g. beat 8 gives "#2", plus the raw beat.
            bigLabel.text = "#" + (beatIndex / 4).ToString ();
            smallLabel.text = beatIndex.ToString ();
        }
        else if (barType == LayoutVisualizerBars.LayoutVisualizerBarType.RegularBeat) {
            GameObject.Destroy (bigLabel.gameObject);
            smallLabel.text = beatIndex.ToString ();
        }
        else if (barType == LayoutVisualizerBars.LayoutVisualizerBarType.SubBeat) {
            GameObject.Destroy (bigLabel.gameObject);
            GameObject.Destroy (smallLabel.gameObject);
        }
    }

    public void SetLanes (int lanes) {
        this.lanes = lanes;
        UpdateTexture ();
    }

    public void SetLaneWidth (float laneWidth) {
        this.laneWidth = laneWidth;
        UpdateTexture ();
    }

    public void HighlightBeatOn () {
        highLightOn = true;
        UpdateTexture ();
    }

    public void HighlightBeatOff () {
        highLightOn = false;
        UpdateTexture ();
    }

    public void SetBeatIndex (float beatIndex) {
        this.beatIndex = beatIndex;

        // Multiples of 4 are main, other whole beats are regular, and any fractional beat is sub:
        // 8, 5 and 5.5 give main, regular and sub.
        barType = (beatIndex % 4) == 0 ? 
            LayoutVisualizerBars.LayoutVisualizerBarType.MainBeat : 
            LayoutVisualizerBars.LayoutVisualizerBarType.RegularBeat;

        if (beatIndex % 1 != 0) {
            barType = LayoutVisualizerBars.LayoutVisualizerBarType.SubBeat;
        }

        // Texture and labels both depend on barType, so they run after it is set.
        UpdateTexture ();
        UpdateLabel ();
    }
}
