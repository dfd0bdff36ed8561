/*
 * Turns touch input into per-lane tap states for a row of lane buttons. Each Update fades out
 * expired highlights and clears last frame's flags. It then maps every began or moved hit spot
 * from inputManager to the nearest lane whose screen rectangle contains it, marks that lane's
 * TapLaneInfo and lights its button. Finally it sets untouched lanes to Off and recomputes the
 * lane screen positions used by the next frame. Start must run SetupMaterials before
 * CreateTapButtons, and both work only once because they release their source assets.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class TapBarScript : MonoBehaviour
{
    /// Public Attributes ///
    public InputManager inputManager;

    public CameraScript cameraScript;
    public GroundScript groundScript;
    public Gameplay_Timer timer;

    public Mesh buttonMesh;
    public Shader tapBarShader;
    public Texture2D tapButtonTexture;

    /// Private Attributes ///
    Material buttonMaterial_off;

    Material buttonMaterial_on;

    [System.NonSerialized]
    public TapLaneInfo[] tapStates = new TapLaneInfo[TheGame.Lanes];

    int lanes = TheGame.Lanes;

    [System.NonSerialized]
    public bool[] highlightOn = new bool[TheGame.Lanes];

    [System.NonSerialized]
    public bool[] highlightOnIgnoreDelay = new bool[TheGame.Lanes];

    [System.NonSerialized]
    public float[] highlightOnDelay = new float[TheGame.Lanes];

    List<TabButton> tapButtons = new List<TabButton>();
    Vector3[] tapPositions = new Vector3[TheGame.Lanes];
    Rect[] tapAreas = new Rect[TheGame.Lanes];

    /// Private Values ///
    float collisionWidth;

    float collisionHeight;
    float halfCollisionWidth;
    float halfCollisionHeight;

    #region Initialization

    private void SetupMaterials()
    {
        // Both materials share one texture with two frames side by side: scale 0.5 shows half of
        // it, offset 0 gives the left half for off and offset 0.5 the right half for on.
        buttonMaterial_off = new Material(tapBarShader);
        buttonMaterial_off.mainTexture = tapButtonTexture;
        buttonMaterial_off.mainTextureScale = new Vector2(0.5f, 1f);
        buttonMaterial_off.mainTextureOffset = new Vector2(0f, 0f);

        buttonMaterial_on = new Material(tapBarShader);
        buttonMaterial_on.mainTexture = tapButtonTexture;
        buttonMaterial_on.mainTextureScale = new Vector2(0.5f, 1f);
        buttonMaterial_on.mainTextureOffset = new Vector2(0.5f, 0f);

        // Once these references are released, a second call would build materials with no shader
        // or texture.
        tapButtonTexture = null;
        tapBarShader = null;
    }

    #endregion Initialization

    private void Awake()
    {
        // Runs before Start, so inputManager must already be assigned, because each entry keeps
        // its own reference to it.
        for (int i = 0; i < lanes; ++i)
        {
            tapStates[i].laneIndex = i;
            tapStates[i].inputManager = inputManager;
            tapStates[i].tapBarScript = this;
        }
    }

    private void Start()
    {
        SetupMaterials();
        // The buttons need buttonMaterial_off, so SetupMaterials has to come first.
        CreateTapButtons();
        ComputeCollisionSize();
    }

    public void SetHighlightOn(int index)
    {
        SetHighlightOn(index, 0);
    }

    public void SetHighlightOn(int index, float delay)
    {
        // The material is swapped only on the change from off to on; repeated calls just refresh
        // the delay.
        if (highlightOn[index] == false)
        {
            OnHighlightOn(index);
        }
        // A later call overwrites the delay, even with a shorter one: a lane set with 0.5 and then
        // 0 turns off on the next Update.
        highlightOnDelay[index] = delay;
        highlightOn[index] = true;
        highlightOnIgnoreDelay[index] = true;
    }

    #region TapButtons

    public void CreateTapButtons()
    {
        for (int i = 0; i < lanes; i++)
        {
            GameObject obj = new GameObject("tap_button");

            /// Attach Mesh ///
            MeshFilter filter = obj.AddComponent<MeshFilter>();
            MeshRenderer renderer = obj.AddComponent<MeshRenderer>();

            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

            filter.sharedMesh = buttonMesh;
            // Buttons share the off and on materials; highlighting only changes which one a
            // renderer points to and never edits the material.
            renderer.sharedMaterial = buttonMaterial_off;

            /// Meta Settings ///
            obj.isStatic = true;
            obj.layer = 8;
            obj.transform.parent = this.gameObject.transform;

            /// Transform Settings ///
            obj.transform.localEulerAngles = new Vector3(0, 0, 180);
            // Offsets are centred on the bar: with 5 lanes the values passed to LaneMath.GetX are
            // -2, -1, 0, 1 and 2.
            obj.transform.localPosition = new Vector3(LaneMath.GetX(i - ((TheGame.Lanes - 1) / 2.0f)), 0, -0.03f);
            obj.transform.localScale = new Vector3(1, 1, 2);

            tapButtons.Add(new TabButton(obj));
        }
        // With the mesh reference gone, calling CreateTapButtons again would make buttons without
        // a mesh.
        buttonMesh = null;
    }

    private void ComputeCollisionSize()
    {
        // Each touch rectangle is wider than one lane's share of the screen, so neighbouring
        // rectangles overlap. With 5 lanes on a 1080-pixel screen it is 360 pixels wide (half
        // 180), and with 3 lanes it spans the full width. ResolveCollision settles overlaps by
        // distance.
        collisionWidth = Screen.width / (TheGame.Lanes - 2.0f);
        // This is integer division: a 1921-pixel screen gives 960, and the half height is 480.
        collisionHeight = Screen.height / 2;

        halfCollisionWidth = collisionWidth * 0.5f;
        halfCollisionHeight = collisionHeight * 0.5f;
    }

    private void ComputeTapPositions()
    {
        for (int i = 0; i < lanes; i++)
        {
            Vector3 spwnPos = this.transform.position;
            // Only x changes per lane; y and z come from this object's position, and the camera
            // converts the point to screen pixels.
            spwnPos.x = LaneMath.GetX(i);

            tapPositions[i] = cameraScript.cameraObj.WorldToScreenPoint(spwnPos);
            tapAreas[i] = new Rect(tapPositions[i].x - halfCollisionWidth, tapPositions[i].y - halfCollisionHeight,
                    collisionWidth, collisionHeight);
        }
    }

    /// <summary>
    /// Returns the screen point from the most recent ComputeTapPositions call.
    /// </summary>
    public Vector3 GetTapPosition(int lineIndex)
    {
        return tapPositions[lineIndex];
    }

    public bool CheckCollision(Vector2 touchPos, int lineIndex)
    {
        int nearestIndex;
        if (ResolveCollision(touchPos, out nearestIndex))
        {
            // True only if the touch resolves to this lane, so a touch inside this lane's area
            // that lies closer to a neighbour's centre returns false.
            return nearestIndex == lineIndex;
        }
        return false;
    }

    public bool ResolveCollision(Vector2 touchPos, out int lineIndex)
    {
        float minDistance = float.MaxValue;
        int nearestIndex = -1;

        for (int i = 0; i < lanes; i++)
        {
            float dist0 = Vector2.Distance(touchPos, tapPositions[i]);
            bool collided = tapAreas[i].Contains(touchPos);
            // Among the rectangles that contain the touch, the closest centre wins, and the strict
            // < keeps the lower index on an exact tie. Example: a touch at x 500 with lane centres
            // at 400 and 560 on the same y picks 560 (60 px against 100).
            if (collided && dist0 < minDistance)
            {
                minDistance = dist0;
                nearestIndex = i;
            }
        }

        lineIndex = nearestIndex;
        // When no rectangle contains the touch, the index stays -1 and the method returns false.
        return lineIndex > -1;
    }

    #endregion TapButtons

    private void OnHighlightOn(int index)
    {
        tapButtons[index].renderer.sharedMaterial = buttonMaterial_on;
    }

    private void OnHighlightOff(int index)
    {
        tapButtons[index].renderer.sharedMaterial = buttonMaterial_off;
    }

    public bool AllowTouchWhenPaused { get; set; }

    private void Update()
    {
        for (int i = 0; i < lanes; i++)
        {
            // A lane lit by Tap has delay 0, so it switches off here on the next frame unless a
            // touch lights it again later in the same Update.
            if (highlightOn[i] == true)
            {
                if (highlightOnDelay[i] > 0)
                {
                    highlightOnDelay[i] -= Time.deltaTime;
                }
                else
                {
                    highlightOn[i] = false;
                    OnHighlightOff(i);
                }
            }
        }

        // Clears the per-frame flags before touches are processed; state_tap and state_slide are
        // kept so Tap can tell a new touch from a held one.
        for (int i = 0; i < lanes; i++)
        {
            highlightOnIgnoreDelay[i] = false;
            tapStates[i].ResetState();
        }

        // While the timer pauses, touches are skipped unless AllowTouchWhenPaused is set, and
        // every lane then falls to Off in the next loop.
        if (!timer.isPausing || AllowTouchWhenPaused)
        {
            for (int i = 0; i < inputManager.hitSpotsCount; ++i)
            {
                // Only the Began and Moved phases count, so a stationary or ended touch does not
                // keep a lane on.
                if (inputManager.hitSpots[i].phase == TouchPhase.Began || inputManager.hitSpots[i].phase == TouchPhase.Moved)
                {
                    int lineIndex;
                    if (ResolveCollision(inputManager.hitSpots[i].touchPos, out lineIndex))
                    {
                        // Several touches can hit one lane; the last one processed sets that
                        // lane's hitSpotIndex.
                        Tap(lineIndex, i);
                    }
                }
            }
        }

        for (int i = 0; i < lanes; i++)
        {
            // Lanes that no touch reached this frame drop to Off, so the next touch starts again
            // at JustOn.
            if (tapStates[i].checkTemp == false)
            {
                tapStates[i].state_tap = TapState.Off;
                tapStates[i].state_slide = TapState.Off;
            }
        }

        // Positions are recomputed after input handling, so collisions in any frame use the
        // positions from the previous Update.
        ComputeTapPositions();
    }

    private void Tap(int lane, int hitSpotIndex)
    {
        // Delay 0 keeps the button lit only for frames that are touched.
        if (highlightOn[lane] == false)
        {
            SetHighlightOn(lane);
        }

        tapStates[lane].checkTemp = true;
        tapStates[lane].hitSpotIndex = hitSpotIndex;

        // Off becomes JustOn on the first touched frame, and On on each following consecutive
        // touched frame; slide state follows the same rule.
        if (tapStates[lane].state_tap == TapState.Off)
        {
            tapStates[lane].state_tap = TapState.JustOn;
        }
        else
        {
            tapStates[lane].state_tap = TapState.On;
        }

        if (tapStates[lane].state_slide == TapState.Off)
        {
            tapStates[lane].state_slide = TapState.JustOn;
        }
        else
        {
            tapStates[lane].state_slide = TapState.On;
        }
    }

    #region Struct

    public enum TapState
    {
        Off,
        JustOn,
        On
    }

    public class TabButton
    {
        public GameObject gameObject;
        public Renderer renderer;

        public TabButton(GameObject obj)
        {
            gameObject = obj;
            renderer = gameObject.GetComponent<Renderer>();
        }
    }

    /// <summary>
    /// Stored by value in tapStates, so members that must persist write through
    /// tapBarScript.tapStates[laneIndex]; the stored entry then changes even when the caller holds
    /// a copy.
    /// </summary>
    public struct TapLaneInfo
    {
        public int laneIndex;
        internal InputManager inputManager;
        internal TapBarScript tapBarScript;

        /// <summary>
        /// Set by Tap when a touch lands in this lane during the current Update and cleared by
        /// ResetState.
        /// </summary>
        internal bool checkTemp;

        public TapState state_tap;
        public TapState state_slide;
        public int hitSpotIndex;
        bool _usedThisFrame;

        /// <summary>
        /// Reads the hit spot from the most recent Tap on this lane.
        /// </summary>
        public InputManager.HitSpot inputMeta
        {
            get { return inputManager.hitSpots[hitSpotIndex]; }
        }

        public bool usingForDrag
        {
            get { return inputManager.touchInput.fingers[inputMeta.fingerId].usingForDrag; }
            set { inputManager.touchInput.fingers[inputMeta.fingerId].usingForDrag = value; }
        }

        public bool usedThisFrame
        {
            get
            {
                // True if this lane was marked this frame, or if the finger's tap has been
                // captured since it began, or if the finger's timeSinceBegin is above zero.
                return tapBarScript.tapStates[laneIndex]._usedThisFrame ||
                    inputManager.touchInput.fingers[inputMeta.fingerId].isTapCapturedSinceBegan || 
                    inputManager.touchInput.fingers[inputMeta.fingerId].timeSinceBegin > 0;
            }
            set
            {
                tapBarScript.tapStates[laneIndex]._usedThisFrame = value;
                // Also marks the hit spot itself, so other readers of inputManager.hitSpots see it
                // as used.
                inputManager.hitSpots[hitSpotIndex].used = value;
            }
        }

        public bool usedThisFrameForFlickAndHold
        {
            set
            {
                tapBarScript.tapStates[laneIndex]._usedThisFrame = value;
                inputManager.hitSpots[hitSpotIndex].used = value;
                // Also flags the finger as captured, so later usedThisFrame reads for that finger
                // stay true while the flag remains set.
                inputManager.touchInput.fingers[inputMeta.fingerId].isTapCapturedSinceBegan = true;
            }
        }

        internal void ResetState()
        {
            checkTemp = false;
            tapBarScript.tapStates[laneIndex]._usedThisFrame = default(bool);
        }
    }

    #endregion Struct
}
