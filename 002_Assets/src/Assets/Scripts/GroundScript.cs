/*
 * Builds the play-field ground from generated strip meshes and animates parts of it each frame.
 * Start calls CreateGround_Static, which sets up the materials first, then uses CreateGroundMesh
 * for the geometry and SetupGround to wrap each mesh in a renderer object placed under this
 * object's parent. The objects are one combined mesh for every lane, edge borders and per-lane
 * highlight and equalizer objects (the last three only when low graphics is off), plus two
 * side-effect strips that start hidden. Update scrolls the side-effect textures and tilts each
 * highlight and equalizer object about X between a resting negative angle and 0, driven by
 * tapBarScript.highlightOn and SetEqualizerOn. The SetNote event handlers show or hide the
 * side-effect strips, and OnDestroy unsubscribes them and destroys the generated meshes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GroundScript : MonoBehaviour
{
    // Have to make sure this sampling is supported on iOS and Android
    private const float beatSampling = 1f; // lanes count per beat (integer)
    public TapBarScript tapBarScript;
    public Gameplay_Timer timer;

    // Shader & material
    private Shader laneShader;
    private Shader borderShader;
    private Shader highlightShader;
    private Shader setNoteSideEffectShader;
    private Material setNoteSideEffectMaterial1;
    private Material setNoteSideEffectMaterial2;
    public Texture2D setNoteSideEffectTexture1;
    public Texture2D setNoteSideEffectTexture2;
    public Texture2D laneAtlasTexture;
    public Texture2D laneEqualizerTexture;
    private Material laneMaterial;
    private Material laneBorderMaterial;
    private Material laneHighlightMaterial;
    private Material laneEqualizerMaterial;
    /// <summary>
    /// The ground spans beats -1 to 30, so CreateGroundMesh gives it 31 segments.
    /// </summary>
    private const float beatStart = -1f;
    private const float beatEnd = 30f;
    private const float startRotate = 31f;
    private const float laneShift = 5f;
    private const float splashSpeed = 30f;
    /// <summary>
    /// Length in beats of the highlight mesh, and also its resting angle: a highlight at -25
    /// degrees is lowered and one at 0 is fully raised.
    /// </summary>
    private const float highLightBeats = 25f;
    private const float equalizerBeats = 6f;

    // Use for assigning static mesh to object
    private Mesh groundMesh;
    private Mesh setNoteHighlightMesh1;
    private Mesh setNoteHighlightMesh2;
    private Mesh highlightMesh;
    private Mesh equalizerMesh;
    private Mesh combineBorderMesh;
    private Mesh combineGroundMesh;
    private Mesh combineSetNoteHighlightMesh;
    private GameObject setnoteEventHighlight1;
    private GameObject setnoteEventHighlight2;
    /// <summary>
    /// Loop bound for every per-lane pass; the per-lane arrays below are also sized from
    /// TheGame.Lanes.
    /// </summary>
    private int lanes = TheGame.Lanes;
    /// <summary>
    /// Border strips are scaled to 0.4 on X and pushed 0.1 outward; the set-note strips use five
    /// times the thickness and ten times the offset.
    /// </summary>
    private float borderThickness = 0.4f;
    private float borderOffset = -0.1f;
    private bool splashDone;
    /// <summary>
    /// Rates in degrees per second. Raising a highlight from -25 at 1000 takes 0.025 s, and
    /// lowering it at 500 takes 0.05 s.
    /// </summary>
    public float highLightOnSpeed = 1000f;
    public float highLightOffSpeed = 500f;
    public float equalizerOnSpeed = 1000f;
    public float equalizerOffSpeed = 15f;

    // Each lane elements
    private float[] laneRotX = new float[TheGame.Lanes];
    private float[] laneHighlightRotX = new float[TheGame.Lanes];
    private float[] laneEqualizerRotX = new float[TheGame.Lanes];
    private List<GameObject> staticLanes = new List<GameObject>();
    private List<GameObject> laneHighlights = new List<GameObject>();
    private List<GameObject> laneEqualizers = new List<GameObject>();

    /// <summary>
    /// Shader.Find returns null for shaders left out of the build, so these named shaders must be
    /// included. All four ground materials share one atlas: the lane uses a 0.48 region offset by
    /// (0.01, 0.51), the border the lower-left half-scale quadrant and the highlight the
    /// lower-right one.
    /// </summary>
    private void SetupMaterial()
    {
        laneShader = Shader.Find("Mobile/AlphaBlendBackgroundAlpha");
        borderShader = Shader.Find("Mobile/AdditiveBackground");
        highlightShader = Shader.Find("Mobile/AdditiveBackground");
        setNoteSideEffectShader = Shader.Find("Mobile/AdditiveOverlay");
        laneMaterial = new Material(laneShader);
        laneBorderMaterial = new Material(borderShader);
        laneHighlightMaterial = new Material(highlightShader);
        laneEqualizerMaterial = new Material(highlightShader);

        setNoteSideEffectMaterial1 = new Material(setNoteSideEffectShader);
        setNoteSideEffectMaterial2 = new Material(setNoteSideEffectShader);
        setNoteSideEffectMaterial1.mainTexture = setNoteSideEffectTexture1;
        setNoteSideEffectMaterial2.mainTexture = setNoteSideEffectTexture2;
        // A V scale of 2.3/5 = 0.46, with the V offsets set in Update (0.02 and 0.52), makes
        // material 1 sample V 0.02–0.48 and material 2 sample V 0.52–0.98.
        setNoteSideEffectMaterial1.mainTextureScale = new Vector2(6f, 2.3f / 5f);
        setNoteSideEffectMaterial2.mainTextureScale = new Vector2(5.5f, 2.3f / 5f);

        laneMaterial.mainTexture = laneAtlasTexture;
        laneBorderMaterial.mainTexture = laneAtlasTexture;
        laneHighlightMaterial.mainTexture = laneAtlasTexture;
        laneEqualizerMaterial.mainTexture = laneEqualizerTexture;
        // Must follow the creation of laneMaterial; before that, SetLaneTransparency does nothing.
        SetLaneTransparency(Options.LaneTransparency);

        laneMaterial.mainTextureScale = new Vector2(0.48f, 0.48f);
        laneBorderMaterial.mainTextureScale = new Vector2(0.5f, 0.5f);
        laneHighlightMaterial.mainTextureScale = new Vector2(0.5f, 0.5f);
        laneMaterial.mainTextureOffset = new Vector2(0.01f, 0.51f);
        laneBorderMaterial.mainTextureOffset = new Vector2(0f, 0f);
        laneHighlightMaterial.mainTextureOffset = new Vector2(0.5f, 0f);

        // The texture fields are cleared after the materials take them. If CreateGround_Static ran
        // a second time, the new materials would get no atlas or equalizer texture.
        laneShader = null;
        borderShader = null;
        highlightShader = null;
        laneAtlasTexture = null;
        laneEqualizerTexture = null;
        setNoteSideEffectShader = null;
    }

    /// <summary>
    /// Alpha is the option value plus 0.1, so 0.5 gives 0.6. Because the material is shared, the
    /// change applies at once to the combined lane object.
    /// </summary>
    public void SetLaneTransparency(float transparency)
    {
        if (laneMaterial != null)
            laneMaterial.color = new Color(1f, 1f, 1f, transparency + 0.1f);
    }

    /// <summary>
    /// Jumps the lane's equalizer straight to 0 degrees, and Update then decays it back to -6. The
    /// index must lie within 0..Lanes-1. In low graphics the value is stored but never applied,
    /// because no equalizer objects exist.
    /// </summary>
    public void SetEqualizerOn(int index)
    {
        laneEqualizerRotX[index] = 0f;
    }

    void Start()
    {
        // The ground objects are built before the handlers are subscribed, so a handler never
        // meets an unassigned side-effect object.
        CreateGround_Static();
        SetNote.OnStart += this.SetNoteStart;
        SetNote.OnSuccess += this.SetNoteSuccess;
        SetNote.OnFail += this.SetNoteFail;
        SetNote.OnReset += this.SetNoteReset;
    }

    /// <summary>
    /// Destroys only the meshes this script generated. Unsubscribing stops the SetNote events from
    /// calling into this destroyed component.
    /// </summary>
    void OnDestroy()
    {
        Destroy(groundMesh);
        Destroy(setNoteHighlightMesh1);
        Destroy(setNoteHighlightMesh2);
        Destroy(highlightMesh);
        Destroy(equalizerMesh);
        Destroy(combineBorderMesh);
        Destroy(combineGroundMesh);
        Destroy(combineSetNoteHighlightMesh);

        SetNote.OnStart -= this.SetNoteStart;
        SetNote.OnSuccess -= this.SetNoteSuccess;
        SetNote.OnFail -= this.SetNoteFail;
        SetNote.OnReset -= this.SetNoteReset;
    }

    private void ShowSetNoteHighlight(bool show)
    {
        // In low graphics the side-effect strips stay in their initial hidden state.
        if (!Options.LowGraphics)
        {
            setnoteEventHighlight1.SetActive(show);
            setnoteEventHighlight2.SetActive(show);
        }
    }

    /// <summary>
    /// A set-note group start shows the side-effect strips; success, failure and reset all hide
    /// them again.
    /// </summary>
    private void SetNoteStart(SetNote.SetNoteGroup group)
    {
        ShowSetNoteHighlight(true);
    }

    private void SetNoteSuccess(SetNote.SetNoteGroup group)
    {
        ShowSetNoteHighlight(false);
    }

    private void SetNoteFail(SetNote.SetNoteGroup group)
    {
        ShowSetNoteHighlight(false);
    }

    private void SetNoteReset()
    {
        ShowSetNoteHighlight(false);
    }

    // Create lanes
    public void CreateGround_Static()
    {
        // Must run first, because every SetupGround call below uses a material created here.
        SetupMaterial();

        // Create material lane
        groundMesh = CreateGroundMesh(Vector2.one, Color.white,
                                        beatStart, beatEnd,
                                        -0.5f, 0.5f,
                                        0f, true, false, false);
        // Both set-note meshes swap U and V, so the texture runs across the strip; only the first
        // also flips V.
        setNoteHighlightMesh1 = CreateGroundMesh(Vector2.one, Color.white,
                                        beatStart, beatEnd,
                                        -0.5f, 0.5f,
                                        0f, true, true, true);
        setNoteHighlightMesh2 = CreateGroundMesh(Vector2.one, Color.white,
                                        beatStart, beatEnd,
                                        -0.5f, 0.5f,
                                        0f, true, true, false);
        // Ends at beat 25 instead of 30 and uses radius bias -0.004, while the equalizer uses
        // -0.008, raw beat V values and six beats.
        highlightMesh = CreateGroundMesh(Vector2.one, Color.white,
                                        beatStart, highLightBeats,
                                        -0.5f, 0.5f,
                                        -0.004f, true, false, false);
        equalizerMesh = CreateGroundMesh(Vector2.one, Color.white,
                                        beatStart, equalizerBeats,
                                        -0.5f, 0.5f,
                                        -0.008f, false, false, false);

        // Show border between lanes
        if (!Options.LowGraphics)
        {
            CombineInstance[] combine = new CombineInstance[2];
            combine[0].mesh = groundMesh;
            // The left border sits at x = -0.1 - 0.5 = -0.6 and the right one at Lanes - 1 + 0.1 +
            // 0.5. These bracket the lanes, which are placed at x = 0..Lanes-1 below.
            combine[0].transform = Matrix4x4.TRS(new Vector3(borderOffset + -0.5f, 0f, 0f), Quaternion.identity, new Vector3(borderThickness, 1f, 1f));
            combine[1].mesh = groundMesh;
            combine[1].transform = Matrix4x4.TRS(new Vector3(TheGame.Lanes - 1 - borderOffset + 0.5f, 0f, 0f), Quaternion.identity, new Vector3(borderThickness, 1f, 1f));

            combineBorderMesh = new Mesh();
            // Merging both copies into one mesh lets a single renderer and material draw both
            // borders.
            combineBorderMesh.CombineMeshes(combine);

            GameObject laneBorder = new GameObject("ground_bd");
            SetupGround(laneBorder, laneBorderMaterial, combineBorderMesh);
            laneBorder.isStatic = true;
            laneBorder.layer = 8;
            laneBorder.transform.parent = gameObject.transform.parent;
            // The blink component receives the gameplay timer.
            BlinkBorder blink = laneBorder.AddComponent<BlinkBorder>();
            blink.timer = timer;
        }

        // Show highlight between lanes
        CombineInstance[] combine2 = new CombineInstance[2];
        combine2[0].mesh = setNoteHighlightMesh1;
        // The left strip sits at -1 - 0.5 = -1.5 and the right at Lanes + 0.5, each scaled to 2 on
        // X. The left uses the flipped-V mesh.
        combine2[0].transform = Matrix4x4.TRS(new Vector3(borderOffset * 10f + -0.5f, 0f, 0f), Quaternion.identity, new Vector3(borderThickness * 5f, 1f, 1f));
        combine2[1].mesh = setNoteHighlightMesh2;
        combine2[1].transform = Matrix4x4.TRS(new Vector3(TheGame.Lanes - 1 - borderOffset * 10f + 0.5f, 0f, 0f), Quaternion.identity, new Vector3(borderThickness * 5f, 1f, 1f));

        combineSetNoteHighlightMesh = new Mesh();
        combineSetNoteHighlightMesh.CombineMeshes(combine2);

        setnoteEventHighlight1 = new GameObject("setnoteEventHighlight1");
        setnoteEventHighlight2 = new GameObject("setnoteEventHighlight2");
        // Both objects share the same geometry but have different materials, so the two texture
        // layers draw on top of each other and scroll at different speeds.
        SetupGround(this.setnoteEventHighlight1, this.setNoteSideEffectMaterial1, combineSetNoteHighlightMesh);
        SetupGround(this.setnoteEventHighlight2, this.setNoteSideEffectMaterial2, combineSetNoteHighlightMesh);
        setnoteEventHighlight1.isStatic = true;
        setnoteEventHighlight1.layer = 8;
        setnoteEventHighlight1.transform.parent = gameObject.transform.parent;
        setnoteEventHighlight2.isStatic = true;
        setnoteEventHighlight2.layer = 8;
        setnoteEventHighlight2.transform.parent = gameObject.transform.parent;
        // Hidden until SetNote.OnStart fires.
        setnoteEventHighlight1.SetActive(false);
        setnoteEventHighlight2.SetActive(false);

        // Create combine static lane
        CombineInstance[] combine1 = new CombineInstance[lanes];
        combineGroundMesh = new Mesh();
        for (int i = 0; i < lanes; i++)
        {
            combine1[i].mesh = groundMesh;
            // Lane i is offset by i units on X, so all lanes go into one mesh and one renderer.
            combine1[i].transform = Matrix4x4.TRS(new Vector3(i, 0f, 0f), Quaternion.identity, Vector3.one);
        }
        combineGroundMesh.CombineMeshes(combine1);

        // Create lane as combined mesh
        GameObject laneGO1 = new GameObject("ground");
        SetupGround(laneGO1, laneMaterial, combineGroundMesh);
        laneGO1.isStatic = true;
        laneGO1.layer = 8;
        laneGO1.transform.parent = gameObject.transform.parent;
        laneGO1.transform.localEulerAngles = new Vector3(0f, 180f, 180f);
        staticLanes.Add(laneGO1);

        // Create lane highlight
        if (!Options.LowGraphics)
        {
            for (int i = 0; i < lanes; i++)
            {
                GameObject laneGO2 = new GameObject("ground_highlight");
                SetupGround(laneGO2, laneHighlightMaterial, highlightMesh);
                laneGO2.layer = 8;
                laneGO2.transform.parent = gameObject.transform.parent;
                // Each highlight starts lowered at -25; Update raises it while the lane's tap bar
                // highlight is on.
                laneHighlightRotX[i] = -1f * highLightBeats;
                laneGO2.transform.localEulerAngles = new Vector3(laneHighlightRotX[i], 180f, 180f);
                // Translate defaults to Space.Self, so the offset follows the object's rotated
                // local X axis.
                laneGO2.transform.Translate(i, 0, 0);
                laneHighlights.Add(laneGO2);
            }
        }

        // Create lane equalizer
        if (!Options.LowGraphics)
        {
            for (int i = 0; i < lanes; i++)
            {
                GameObject laneGO2 = new GameObject("ground_equalizer");
                SetupGround(laneGO2, laneEqualizerMaterial, equalizerMesh);
                laneGO2.layer = 8;
                laneGO2.transform.parent = gameObject.transform.parent;
                // Equalizers rest at -6 until SetEqualizerOn raises one to 0.
                laneEqualizerRotX[i] = -1f * equalizerBeats;
                laneGO2.transform.localEulerAngles = new Vector3(laneEqualizerRotX[i], 180f, 180f);
                laneGO2.transform.Translate(i, 0, 0);
                laneEqualizers.Add(laneGO2);
            }
        }
    }

    /// <summary>
    /// Texture offsets come from time since level load rather than an accumulated value, so after a
    /// pause the scrolling resumes at the position for the current time. Material 2 scrolls at a
    /// fifth of the speed of material 1.
    /// </summary>
    private void Update()
    {
        if (!timer.isPausing)
        {
            if (setnoteEventHighlight1.activeSelf)
            {
                setNoteSideEffectMaterial1.mainTextureOffset = new Vector2(-Time.timeSinceLevelLoad * 3f, 0.02f);
            }
            if (setnoteEventHighlight2.activeSelf)
            {
                setNoteSideEffectMaterial2.mainTextureOffset = new Vector2(-Time.timeSinceLevelLoad * 3f * 0.2f, 0.52f);
            }
        }

        // The per-lane lists are empty in low graphics, so this guard keeps the loops from
        // indexing them.
        if (!Options.LowGraphics)
        {
            // Lane highlight
            for (int i = 0; i < lanes; i++)
            {
                bool changed = false;
                // tapBarScript.highlightOn must hold at least one entry per lane.
                if (tapBarScript.highlightOn[i])
                {
                    if (laneHighlightRotX[i] < 0f)
                    {
                        laneHighlightRotX[i] += Time.deltaTime * highLightOnSpeed;
                        changed = true;
                        // Clamps the overshoot from a large frame time so the angle never passes
                        // 0.
                        if (laneHighlightRotX[i] > 0f) laneHighlightRotX[i] = 0f;
                    }
                }
                else if (laneHighlightRotX[i] > -1f * highLightBeats)
                {
                    laneHighlightRotX[i] -= Time.deltaTime * highLightOffSpeed;
                    changed = true;
                    if (laneHighlightRotX[i] < -1f * highLightBeats) laneHighlightRotX[i] = -1f * highLightBeats;
                }
                // The transform is written only when the angle moved, which skips idle lanes.
                if (changed) laneHighlights[i].transform.localEulerAngles = new Vector3(laneHighlightRotX[i], 180f, 180f);
            }

            // Equalizer
            for (int i = 0; i < lanes; i++)
            {
                bool changed = false;
                if (laneEqualizerRotX[i] > -1f * equalizerBeats)
                {
                    // The decay rate is 15 - (angle / -6) * 13 degrees per second: 15 at 0, 8.5 at
                    // -3 and 2 near -6. So an equalizer falls fast just after a hit and slows as
                    // it settles.
                    laneEqualizerRotX[i] -= Time.deltaTime * (equalizerOffSpeed - laneEqualizerRotX[i] / (-1f * equalizerBeats) * (equalizerOffSpeed - 2f));
                    changed = true;
                    if (laneEqualizerRotX[i] < -1f * equalizerBeats) laneEqualizerRotX[i] = -1f * equalizerBeats;
                }
                if (changed)
                {
                    // beat sampling to smooth animation
                    float sampledBeat = laneEqualizerRotX[i] - laneEqualizerRotX[i] % beatSampling;
                    laneEqualizers[i].transform.localEulerAngles = new Vector3(sampledBeat, 180f, 180f);
                }
            }
        }
    }

    /// <summary>
    /// Gives the object a mesh filter and renderer with shadows and reflection probes off. Shared
    /// mesh and material references are used, so objects built from the same mesh or material draw
    /// the same single asset.
    /// </summary>
    private void SetupGround(GameObject ground, Material material, Mesh mesh)
    {
        MeshFilter filter = ground.AddComponent<MeshFilter>();
        MeshRenderer renderer = ground.AddComponent<MeshRenderer>();
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        filter.sharedMesh = mesh;
        renderer.sharedMaterial = material;
    }

    /// <summary>
    /// Builds a strip with two vertices per row, at toLine and fromLine, for evenly spaced beats.
    /// Rows always run upward from fromBeat by |toBeat - fromBeat|, and at least one segment is
    /// made. For -1 to 30 this gives 31 segments, 32 rows, 64 vertices and 186 indices.
    /// </summary>
    private Mesh CreateGroundMesh(Vector2 scaleUV, Color color, float fromBeat, float toBeat, float fromLine, float toLine, float radiusBias, bool uv01, bool swapUV, bool flipV)
    {
        // Index of beat
        float beats = Mathf.Abs(toBeat - fromBeat);
        int segment = Mathf.Max(1, Mathf.CeilToInt(beats * beatSampling));
        int vertexCount = segment + 1;
        // Position
        Vector3[] posLst = new Vector3[vertexCount * 2];
        // UV
        Vector2[] uv = new Vector2[posLst.Length];
        // Color
        Color[] colorLst = new Color[posLst.Length];

        // Each beat
        for (int beatIndex = 0; beatIndex < vertexCount; beatIndex++)
        {
            float beat = fromBeat + beats * ((float)beatIndex / (float)(vertexCount - 1));
            posLst[beatIndex * 2] = LaneMath.GetKeyPosByAngle(toLine, beat, radiusBias);
            posLst[beatIndex * 2 + 1] = LaneMath.GetKeyPosByAngle(fromLine, beat, radiusBias);
            colorLst[beatIndex * 2] = Color.white;
            colorLst[beatIndex * 2 + 1] = Color.white;
            float xu = 1f;
            float xl = 0f;
            if ( uv01 ) {
                // V is beatIndex / vertexCount, so with 32 rows the last row reaches 31/32, not 1.
                uv[beatIndex * 2] = new Vector2(xu, ((float)beatIndex) / ((float)vertexCount));
                uv[beatIndex * 2 + 1] = new Vector2(xl, ((float)beatIndex) / ((float)vertexCount));
            }
            else {
                // Without uv01, V is the raw beat value, for example -1 to 6 for the equalizer.
                uv[beatIndex * 2] = new Vector2(xu, beat);
                uv[beatIndex * 2 + 1] = new Vector2(xl, beat);
            }

            // Swap UV
            if ( swapUV ) {
                // After the swap, U follows the row position and V is 1 on the toLine edge and 0
                // on the fromLine edge. flipV reverses those two values.
                float temp = uv[beatIndex * 2].x;
                uv[beatIndex * 2].x = uv[beatIndex * 2].y;
                uv[beatIndex * 2].y = temp;
                temp = uv[beatIndex * 2 + 1].x;
                uv[beatIndex * 2 + 1].x = uv[beatIndex * 2 + 1].y;
                uv[beatIndex * 2 + 1].y = temp;

                if ( flipV ) {
                    uv[beatIndex * 2].y = 1f - uv[beatIndex * 2].y;
                    uv[beatIndex * 2 + 1].y = 1f - uv[beatIndex * 2 + 1].y;
                }
            }
        }

        // Triangles index
        int[] triLst = new int[segment * 6];
        for (int seg = 0; seg < segment; seg++)
        {
            // Each segment forms two triangles from rows seg and seg+1; for seg 0 they are (0, 1,
            // 2) and (2, 1, 3).
            triLst[seg * 6] = seg * 2;
            triLst[seg * 6 + 1] = seg * 2 + 1;
            triLst[seg * 6 + 2] = seg * 2 + 2;
            triLst[seg * 6 + 3] = seg * 2 + 2;
            triLst[seg * 6 + 4] = seg * 2 + 1;
            triLst[seg * 6 + 5] = seg * 2 + 3;
        }

        // Output Mesh
        Mesh m = new Mesh()
        {
            vertices = posLst,
            colors = colorLst,
            uv = uv,
            triangles = triLst
        };

        // The caller owns the returned mesh; every mesh made here is kept in a field and destroyed
        // in OnDestroy.
        return m;
    }
}
