/*
 * Captures a gameplay screenshot by drawing tagged cameras into an off-screen texture at a timed
 * moment, then encodes it to JPEG into MeldaniaCache when the path is first asked for. It also
 * pops and shrinks the combo number, and gives gameplay scenes a base class that runs a 3-2-1
 * countdown before un-pausing the timer. The static AutoScreenshotComponent.Instance is shared
 * state: AutoScreenshot reads it, and GameVisBase resumes it when its countdown ends. Nothing is
 * saved unless Render has run at least once before SaveResult or ResultPath.
 */
using System;
using UnityEngine;

public static class AutoScreenshot
{
	public static string LatestResultRelativePath
	{
		get
		{
			string result;
			// A live component decides through ResultPath, which may save on demand; with no
			// component, the fixed path is returned only if MeldaniaCache still reports a file
			// there.
			if (AutoScreenshotComponent.Instance != null)
			{
				result = AutoScreenshotComponent.Instance.ResultPath;
			}
			else
			{
				if (MeldaniaCache.Exists(AutoScreenshotComponent.AUTO_SCREENSHOTS_PATH))
				{
					result = AutoScreenshotComponent.AUTO_SCREENSHOTS_PATH;
				}
				else
				{
					result = null;
				}
			}
			return result;
		}
	}
}

public class AutoScreenshotComponent : MonoBehaviour
{
	public const string AUTO_SCREENSHOTS_PATH = "AutoScreenshot/0.jpg";

	/// <summary>
	/// 0x5A is 90, the quality passed to EncodeToJPG.
	/// </summary>
	private const int JPEG_QUALITY = 0x5A;

	private const int SIZE_SHRINK_DIVIDER = 1;

	public static AutoScreenshotComponent Instance
	{
		get;
		private set;
	}

	/// <summary>
	/// Awake sets the singleton, so the component that wakes last is the one every caller sees.
	/// </summary>
	private void Awake()
	{
		AutoScreenshotComponent.Instance = this;
	}

	private void OnDestroy()
	{
		if (this.renderTarget != null)
		{
			UnityEngine.Object.Destroy(this.renderTarget);
			this.renderTarget = null;
		}
		// Clearing the singleton makes AutoScreenshot fall back to the cached file.
		AutoScreenshotComponent.Instance = null;
	}

	private void Start()
	{
		// Removes a file left from an earlier run, so the fallback path never reports a stale
		// screenshot.
		MeldaniaCache.Delete(AUTO_SCREENSHOTS_PATH);
		this.renderCount = 0;
		this.renderTarget = new RenderTexture(Screen.width, Screen.height, 0);
		GameObject[] cameraObjects = GameObject.FindGameObjectsWithTag("AutoScreenshotCam");
		this.cameras = new Camera[cameraObjects.Length];
		for (int i = 0; i < cameraObjects.Length; i++)
		{
			this.cameras[i] = cameraObjects[i].GetComponent<Camera>();
			// Cameras are disabled so they draw only when Render calls them, and every one of them
			// writes into the same shared texture.
			this.cameras[i].enabled = false;
			this.cameras[i].targetTexture = this.renderTarget;
		}
		GameObject frameObject = GameObject.FindGameObjectWithTag("AutoScreenshotCamFrame");
		if (frameObject != null)
		{
			this.cameraFrame = frameObject.GetComponent<Camera>();
			this.cameraFrame.enabled = false;
			this.cameraFrame.targetTexture = this.renderTarget;
		}
		// Sorts by ascending depth so deeper cameras draw over earlier ones; scaling by 100 keeps
		// two decimals, e.g. depths 0.5 and 0.25 give 50 - 25 = 25, so 0.25 comes first, while
		// depths closer than 0.01 compare equal.
		Array.Sort<Camera>(this.cameras, (Camera a, Camera b) => (int)(a.depth * 100f) - (int)(b.depth * 100f));
	}

	private void Render()
	{
		if (this.renderTarget == null)
		{
			return;
		}
		for (int i = 0; i < this.cameras.Length; i++)
		{
			if (this.cameras[i] != null)
			{
				this.cameras[i].Render();
			}
		}
		// SaveResult and ResultPath use this count to refuse saving before any scene has been
		// drawn.
		this.renderCount++;
	}

	private void RenderFrame()
	{
		if (this.renderTarget == null || this.cameraFrame == null)
		{
			return;
		}
		this.cameraFrame.Render();
	}

	/// <summary>
	/// The frame camera is drawn over the last scene render only at save time, and ReadPixels
	/// copies from RenderTexture.active, which is why the target is made active first and cleared
	/// afterwards.
	/// </summary>
	public void SaveResult()
	{
		if (this.renderCount <= 0)
		{
			return;
		}
		this.RenderFrame();
		RenderTexture.active = this.renderTarget;
		Texture2D texture2D = new Texture2D(this.renderTarget.width, this.renderTarget.height, TextureFormat.RGB24, false);
		texture2D.ReadPixels(new Rect(0f, 0f, (float)this.renderTarget.width, (float)this.renderTarget.height), 0, 0);
		texture2D.Apply();
		byte[] data = texture2D.EncodeToJPG(JPEG_QUALITY);
		this.resultSaved = true;
		MeldaniaCache.Cache(AUTO_SCREENSHOTS_PATH, data);
		RenderTexture.active = null;
	}

	/// <summary>
	/// Saves lazily on first read; once resultSaved is true, later renders are not re-encoded and
	/// the same path is returned.
	/// </summary>
	public string ResultPath
	{
		get
		{
			if (this.renderTarget != null && !this.resultSaved && this.renderCount > 0)
			{
				this.SaveResult();
			}
			return (!this.resultSaved) ? null : AUTO_SCREENSHOTS_PATH;
		}
	}

	public bool IsPausing
	{
		get;
		private set;
	}

	public void Schedule(Vector2 takeScreenshotInTheNextSeconds)
	{
		// The seed is the server time, so calls that see the same ServerUnixTime pick the same
		// delay; with (2, 5), Next(2000, 5000) gives 2000–4999 ms, which is 2.0 to 4.999 s, and
		// the upper bound is never reached.
		System.Random random = new System.Random(DateTimeLib.ServerUnixTime);
		float seconds = (float)random.Next((int)(takeScreenshotInTheNextSeconds.x * 1000f), (int)(takeScreenshotInTheNextSeconds.y * 1000f)) / 1000f;
		this.Schedule(seconds);
	}

	public void Schedule(float takeScreenshotInTheNextSeconds)
	{
		this.isTaking = false;
		this.isScheduling = true;
		this.countDown = takeScreenshotInTheNextSeconds;
	}

	public void TakeAndSchedule(Vector2 takeScreenshotInTheNextSeconds)
	{
		System.Random random = new System.Random(DateTimeLib.ServerUnixTime);
		float seconds = (float)random.Next((int)(takeScreenshotInTheNextSeconds.x * 1000f), (int)(takeScreenshotInTheNextSeconds.y * 1000f)) / 1000f;
		this.TakeAndSchedule(seconds);
	}

	/// <summary>
	/// Draws a frame now and arms another capture after the delay, so the later frame overwrites
	/// this one in the texture.
	/// </summary>
	public void TakeAndSchedule(float takeScreenshotInTheNextSeconds)
	{
		this.isTaking = false;
		this.isScheduling = true;
		this.Render();
		this.countDown = takeScreenshotInTheNextSeconds;
	}

	public void Pause()
	{
		this.IsPausing = true;
	}

	public void Resume()
	{
		this.IsPausing = false;
	}

	/// <summary>
	/// Stops the pending capture only; frames already rendered and any saved result stay.
	/// </summary>
	public void Abort()
	{
		this.isTaking = false;
		this.isScheduling = false;
		this.countDown = 0f;
	}

	/// <summary>
	/// The countdown only runs while a capture is armed and not paused, and a capture fires once,
	/// then disarms until the next Schedule call.
	/// </summary>
	private void Update()
	{
		if (!this.isTaking && !this.isScheduling)
		{
			return;
		}
		if (this.IsPausing)
		{
			return;
		}
		if (this.isScheduling)
		{
			this.countDown -= Time.deltaTime;
		}
		if (this.isTaking || (this.isScheduling && this.countDown <= 0f))
		{
			this.Render();
			this.isScheduling = false;
			this.isTaking = false;
		}
	}

	private bool isTaking;

	private bool isScheduling;

	private float countDown;

	private RenderTexture renderTarget;

	private Camera[] cameras;

	private Camera cameraFrame;

	private int renderCount;

	private bool resultSaved;
}

public static class ScreenshotHelper
{
	public static void TakeScreenshot(string path, bool openDirAfter = false)
	{
		// The directory is made first so the capture has a folder to write into.
		Meldania.Engine.FileIOHelper.EnsureDirectory(path);
		Application.CaptureScreenshot(path);
	}
}

public class ComboDrawerScript : MonoBehaviour
{
	/// <summary>
	/// Zero hides the counter. Any other value shows it, restarts the 0.4 s auto-hide and
	/// re-centres it only when the digit count changes: 3 digits at a digit width of 10 put it at x
	/// = -15. The scale is then set to pop.
	/// </summary>
	public void Set(int combo)
	{
		if (combo == 0)
		{
			if (!this.comboDrawer.isHidden)
			{
				this.comboDrawer.Hide();
			}
			return;
		}
		if (this.comboDrawer.isHidden)
		{
			this.comboDrawer.Show();
		}
		this.autoHideCount = autoHide;
		int digits = this.comboDrawer.SetNumber(combo, 1);
		if (digits != this.currentDigits)
		{
			Vector3 localPosition = new Vector3(-(digits * this.comboDrawer.digitScale.x) * 0.5f, this.comboDrawer.digitScale.y * 0.5f, 0f);
			this.comboDrawer.transform.localPosition = localPosition;
			this.currentDigits = digits;
		}
		this.scaling = scaleUp;
	}

	private void Update()
	{
		if (this.autoHideCount > 0f)
		{
			this.autoHideCount -= Time.deltaTime;
			if (this.autoHideCount < 0f && !this.comboDrawer.isHidden)
			{
				this.comboDrawer.Hide();
			}
		}
		if (this.scaling > 0f)
		{
			this.scaling -= Time.deltaTime * scaleDownSpeed;
			if (this.scaling < 0f)
			{
				this.scaling = 0f;
			}
			// Scale jumps to 5 + 5.5 = 10.5 and falls back at 60 per second, reaching 5 after
			// about 0.09 s.
			base.transform.localScale = new Vector3(defaultScale + this.scaling, defaultScale + this.scaling, 1f);
		}
	}

	public NumberDrawer comboDrawer;

	private const float scaleUp = 5.5f;

	private const float defaultScale = 5f;

	private const float scaleDownSpeed = 60f;

	private const float autoHide = 0.4f;

	private float scaling;

	private float autoHideCount;

	private float currentDigits;
}

public abstract class GameVisBase : MonoBehaviour
{
	public bool AllowUpdateWhenPaused { get;set; }
	public SpeedMultiplierController speedMultiplier = new SpeedMultiplierController(true);

	protected abstract void OnStart();

	protected abstract void OnUpdate();

	private void Awake()
	{
		this.seqManager = new SequenceManager();
		this.seqManager.timer = this.timer;
		// The level editor always uses the OneToFive set, whatever set was chosen.
		SpeedMultiplierController.SpeedMultiplierSet selectedSet = this.speedMultiplier.SelectedSet;
		if (LevelEditorGlobal.IsInLevelEditor)
		{
			selectedSet = SpeedMultiplierController.SpeedMultiplierSet.OneToFive;
		}
		this.speedMultiplier.SetUp(selectedSet, TheGame.Speed_Multiplier);
		// seqManager gets its timer before OnStart, so subclasses can use both there.
		this.OnStart();
	}

	private void Update()
	{
		if (this.resumeCountDown > 0f)
		{
			this.resumeCountDown -= Time.deltaTime;
			// With resumeCountDown starting at 3 and countDownNum at 3, the digits 3, 2 and 1 show
			// as the remaining time drops below 3, 2 and 1 s, each with the sound.
			if (this.resumeCountDown < (float)this.countDownNum && this.countDownNum > 0)
			{
				this.comboDrawer.Set(this.countDownNum);
				this.countDownNum--;
				GlobalManager.PlaySFX(this.sfx_countDown);
			}
			if (this.resumeCountDown <= 0f)
			{
				this.resumeCountDown = 0f;
				this.timer.Resume(0.8f);
				if (AutoScreenshotComponent.Instance != null)
				{
					AutoScreenshotComponent.Instance.Resume();
				}
			}
		}
		// Runs every frame, even while paused; for example, a multiplier of 2, a song speed of 1
		// and a radius of 200 give 40 / 2 × 1 = 20.
		this.seqManager.Update(this.timer.currentBeat, 40f / (TheGame.Speed_Multiplier * TheGame.Speed_SongSpeed) * (TheGame.Lane_Radius / 200f), stayDelay);
		if (!this.timer.isPausing || this.AllowUpdateWhenPaused)
		{
			this.OnUpdate();
		}
	}

	public void DisableCountDown()
	{
		this.disableCountDown = true;
	}

	public bool IsCountingDown
	{
		get
		{
			return this.resumeCountDown > 0f;
		}
	}

	public void CancelCountDown()
	{
		this.resumeCountDown = 0f;
	}

	/// <summary>
	/// The countdown starts only if timer.Pause returns true; with alert, it waits until the player
	/// presses the resume option in the message box.
	/// </summary>
	public void DoCountDown(bool alert)
	{
		if (this.disableCountDown)
		{
			return;
		}
		if (this.timer.Pause(0f))
		{
			if (alert)
			{
				MsgBox.OneOption(Locale.Strings.gamePaused, Locale.Strings.gamePaused_AreYouReady, "<color=#87F717>" + Locale.Strings.ingameResume + "</color>", delegate()
				{
					this.resumeCountDown = 3f;
					this.countDownNum = 3;
				}, true, null, null, TextAlignment.Left, ThapsterAtlasId.Menu);
			}
			else
			{
				this.resumeCountDown = 3f;
				this.countDownNum = 3;
			}
		}
	}

	/// <summary>
	/// On returning to the app, a running game is paused behind the alert. A countdown already
	/// running is cleared, and DoCountDown is called again with the alert. A paused game with no
	/// countdown is left as it is.
	/// </summary>
	private void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			return;
		}
		if (!this.timer.isPausing)
		{
			this.DoCountDown(true);
		}
		else if (this.resumeCountDown > 0f)
		{
			this.resumeCountDown = 0f;
			this.DoCountDown(true);
		}
	}

	private void OnDestroy()
	{
		this.speedMultiplier.Reset();
		this.speedMultiplier = null;
	}

	public SequenceManager seqManager;

	public InputManager inputManager;

	public Gameplay_Timer timer;

	public HitEval hitEval;

	public ComboDrawerScript comboDrawer;

	public const float stayDelay = 0.35f;

	protected Vector2 resolution;

	public AudioClip sfx_countDown;

	private float resumeCountDown;

	private int countDownNum;

	private bool disableCountDown;
}

public class GameplayUI : MonoBehaviour
{
	private void Start()
	{
		// Labels get their localized text once at start.
		this.SetLocaleText();
	}

	private void SetLocaleText()
	{
		this.bestScore.text = Locale.Strings.gameplayBestScore;
		this.comboBonus.text = Locale.Strings.comboBonus;
		this.gameplayTrial.text = Locale.Strings.gameplayTrial;
		this.receiveExpAndTC.text = Locale.Strings.GamePlayScreen_getReward;
	}

	public UILabel bestScore;

	public UILabel comboBonus;

	public UILabel gameplayTrial;

	public UILabel receiveExpAndTC;
}
