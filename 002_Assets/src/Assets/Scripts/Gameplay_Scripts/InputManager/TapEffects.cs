/*
 * Shows a short spinning, growing flash at a lane's tap point whenever ExplodeHit is called for
 * that lane. Awake builds one hidden sprite per lane, all sharing one additive material.
 * ExplodeHit places and shows the sprite, and Update counts down its time, scales and rotates it,
 * and hides it when the time runs out. A shared flicker flag alternates the scale of all active
 * flashes.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class TapEffects : MonoBehaviour
{
    int lanes = TheGame.Lanes;

    public Texture2D explodeTexture;
    public Shader effectShader;

    public TapBarScript tapBarScript;
    public Camera camera2D;

    ExplosionRef[] explosionObjects = new ExplosionRef[TheGame.Lanes];
    Explode[] explosionSlots = new Explode[TheGame.Lanes];

    public float explodeTime;
    public Vector2 explosionSize;
    public float explosionSizeAdd;

    bool lowGraphics;

    // 画像の明滅
    float exVibrateTimeCount;
    bool vibrate;

    public float exVibrateTime;
    public float exVibrateScale;

    void Awake()
    {
        // Read once, so changing the option later has no effect on this component.
        lowGraphics = Options.LowGraphics;

        /// Setup ///
        Shader eshader = (effectShader == null) ? Shader.Find("Mobile/AdditiveOverlay") : effectShader;
        Material emat = new Material(eshader);
        emat.mainTexture = explodeTexture;

        for (int i = 0; i < explosionSlots.Length; i++)
        {
            CreateExplosion(i, emat);
        }

        explodeTexture = null;
        effectShader = null;
    }

    private void CreateExplosion(int i, Material material)
    {
        explosionSlots[i].index = i;

        GameObject obj = new GameObject("explode");
        // Zero scale keeps the sprite invisible until Update sizes it.
        obj.transform.localScale = new Vector3(0, 0, 1);

        SpriteHelper.CreateSprite(obj, material, true);

        ExplosionRef aobj = new ExplosionRef(obj);
        aobj.renderer.enabled = false;
        explosionObjects[i] = aobj;
    }

    public void ExplodeHit(int lineIndex)
    {
        // The world position is computed only on a lane's first hit and reused after that.
        if (explosionSlots[lineIndex].ever == false)
        {
            Vector3 temp = tapBarScript.GetTapPosition(lineIndex);

            ///カメラが移動したので座標変換
            Vector3 exPositon = camera2D.ScreenToWorldPoint(temp) * 5;
            exPositon.z = 0;
            explosionSlots[lineIndex].ever = true;
            explosionObjects[lineIndex].transform.position = exPositon;
        }

        // Each hit restarts the full duration, so rapid hits keep the flash visible.
        explosionSlots[lineIndex].time = explodeTime;
        explosionObjects[lineIndex].renderer.enabled = true;

        explosionObjects[lineIndex].transform.localEulerAngles = new Vector3(
            0, 0, Random.Range(0f, 360f)
            );
    }

    private void Update()
    {
        ///tap effect vibrate
        exVibrateTimeCount += Time.deltaTime;

        bool neverVibtate = false;

        // Removes whole periods but flips the flag only once per frame, however many periods
        // elapsed: a period of 0.05 and a 0.12 s frame leave 0.02 and flip once. exVibrateTime
        // must be above zero, or this loop never ends.
        while (exVibrateTimeCount > exVibrateTime)
        {
            exVibrateTimeCount -= exVibrateTime;
            neverVibtate = true;
        }
        if (neverVibtate) vibrate = !vibrate;

        ///tap effect motion
        for (int i = 0; i < lanes; i++)
        {
            if (explosionSlots[i].time > 0)
            {
                ExplosionRef thisRef = explosionObjects[i];
                explosionSlots[i].time -= Time.deltaTime;

                // Progress runs from 0 to 1 over the flash and SmoothStep eases the extra size;
                // for example, explodeTime 0.4 with 0.2 left gives half of explosionSizeAdd.
                float adder = Mathf.SmoothStep(0, explosionSizeAdd, 1 - (explosionSlots[i].time / explodeTime));
                float vibrateScale = (vibrate) ? exVibrateScale : 1;

                Vector3 scale = new Vector3((explosionSize.x + adder) * vibrateScale * 5, (explosionSize.y + adder) * vibrateScale * 5, 1);


                if (lowGraphics)
                    scale *= 0.8f;

                thisRef.transform.localScale = scale;
                thisRef.transform.localEulerAngles = new Vector3(0, 0,
                    thisRef.transform.localEulerAngles.z - (Time.deltaTime * 180));

                if (explosionSlots[i].time <= 0)
                {
                    thisRef.renderer.enabled = false;
                }
            }
        }
    }

    private class ExplosionRef
    {
        public GameObject gameObject;
        public Renderer renderer;
        public Transform transform;

        public ExplosionRef(GameObject obj)
        {
            this.gameObject = obj;
            this.gameObject.layer = LayerMask.NameToLayer("UI");
            this.transform = obj.transform;
            this.renderer = gameObject.GetComponent<Renderer>();
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
        }
    }

    private struct Explode
    {
        public int index;
        public float time;
        public bool ever;
    }
}
