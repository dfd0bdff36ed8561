/*
 * An abstract MonoBehaviour base for ad players. Play stores the session, reads the first
 * placement id, the creative metadata and the "url" entry, and adds the background. It then mutes
 * the game's audio sources and switches off its UICameras and colliders before handing over to the
 * subclass through OnPlay. Each frame, Update sends a left-button release through CheckClick,
 * which tries the registered UI components, then the click area, then OnCheckClick, and then calls
 * OnUpdate. End, ForceEnd and OnDestroy restore only what this player itself muted or disabled,
 * and they finish the session once.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ZendaToPlayer : MonoBehaviour
{
    /// <summary>
    /// The GUI camera found through the GUILayer and its original depth. DisableCameras saves them
    /// so that EnableCameras can put the depth back.
    /// </summary>
    private GUILayer guilayer;
    private Camera guicam;
    private float depth;
    protected GUITexture clickArea;
    private GUITexture displaySurface;
    private Texture2D loadedImage;
    protected abstract void OnPlay();
    protected abstract void OnUpdate();
    /// <summary>
    /// These lists hold only the objects this player disabled or muted. Restoring walks them and
    /// then clears them, so objects that were already off stay off.
    /// </summary>
    private List<UICamera> tempCams = new List<UICamera>();
    private List<Collider> tempColl = new List<Collider>();
    private List<UnityEngine.AudioSource> tempAudios = new List<AudioSource>();
    /// <summary>
    /// CheckClick tests these components in list order. The first hit fires its callback and ends
    /// the search.
    /// </summary>
    protected List<ZendaToPlayerUIComponent> uiComponents = new List<ZendaToPlayerUIComponent>();
    /// <summary>
    /// Play replaces this with the creative's metadata when that is not null. Otherwise it stays an
    /// empty dictionary.
    /// </summary>
    protected Dictionary<string, string> CreativeMeta = new Dictionary<string, string>();

    protected ZendaToSession Session { get; private set; }
    protected string PlacementId { get; private set; }
    protected bool IsPlayed { get; private set; }

    protected string ExternalURL { get; private set; }

    public bool IsPlayerEnded { get; private set; }
    public bool IsGameObjectDestroyed { get; private set; }

    public void Play(ZendaToSession session)
    {
        Session = session;

        // Only the first placement id is used. With none, PlacementId stays null, and LogEvent
        // passes null to the record.
        if (Session.AdCreative.ServerTargeting.PlacementIds.Count > 0)
        {
            PlacementId = Session.AdCreative.ServerTargeting.PlacementIds[0];
        }

        if (Session.AdCreative.MetaData != null)
        {
            CreativeMeta = Session.AdCreative.MetaData;
        }

        // The preset BG
        ZendaToPlayerHelper.SetBackgroundImage(this.gameObject.transform);

        IsPlayed = true;

        // Only a "url" entry sets ExternalURL. Without one, a click on the click area is consumed
        // but opens nothing.
        if (Session.AdCreative.MetaData.ContainsKey("url"))
        {
            ExternalURL = Session.AdCreative.MetaData["url"];
        }

        // This runs before OnPlay, so the subclass starts with the game muted and its UICameras
        // and colliders off.
        DisableSound();
        DisableCameras();

        OnPlay();
    }

    // To be called inside extended player
    protected void End()
    {
        IsPlayerEnded = true;

        // The session check makes End and ForceEnd restore state and end the session at most once,
        // even if both run.
        if (!Session.IsSessionEnded)
        {
            EnableSounds();
            EnableCameras();

            Session.EndSession();
        }
    }

    public void ForceEnd()
    {
        IsPlayerEnded = true;

        if (!Session.IsSessionEnded)
        {
            EnableSounds();
            EnableCameras();

            Session.ForceEndSession();
        }
    }

    /// <summary>
    /// When the object is destroyed before End, this still restores the game and force-ends the
    /// session.
    /// </summary>
    protected virtual void OnDestroy()
    {
        IsGameObjectDestroyed = true;

        if (!IsPlayerEnded)
        {
            ForceEnd();
        }
    }

    private void DisableCameras()
    {
        // Without a GUILayer, nothing is changed here, and EnableCameras finds nothing to restore.
        guilayer = FindObjectOfType<GUILayer>();

        if (guilayer != null)
        {
            guicam = guilayer.gameObject.GetComponent<Camera>();
            depth = guicam.depth;
            // Depth 10 renders the GUI camera after cameras of lower depth, so the ad draws over
            // them.
            guicam.depth = 10;

            UICamera[] cameras = FindObjectsOfType<UICamera>();
            Collider[] cl = FindObjectsOfType<Collider>();

            foreach (UICamera camera in cameras)
            {
                // Only cameras that are active at this moment are disabled and remembered.
                if (camera != guicam && camera.isActiveAndEnabled)
                {
                    camera.enabled = false;
                    tempCams.Add(camera);
                }
            }

            foreach (Collider c in cl)
            {
                if (c != guicam && c.enabled)
                {
                    c.enabled = false;
                    tempColl.Add(c);
                }
            }
        }
    }

    private void EnableCameras()
    {
        if (guicam != null)
        {
            guicam.depth = depth;
        }

        foreach (UICamera c in tempCams)
        {
            // The null check skips objects that were destroyed while the ad was playing.
            if (c != null)
            {
                c.enabled = true;
            }
        }
        tempCams.Clear();

        foreach (Collider c in tempColl)
        {
            if (c != null)
            {
                c.enabled = true;
            }
        }
        tempColl.Clear();
    }

    private void DisableSound()
    {
        AudioSource[] gameSounds = FindObjectsOfType<AudioSource>();

        foreach (AudioSource gameSound in gameSounds)
        {
            // Sources that were already muted are skipped, so EnableSounds does not unmute them.
            if (!gameSound.mute)
            {
                gameSound.mute = true;

                tempAudios.Add(gameSound);
            }
        }
    }

    private void EnableSounds()
    {
        foreach (AudioSource gameSound in tempAudios)
        {
            if (gameSound != null)
            {
                gameSound.mute = false;
            }
        }
        tempAudios.Clear();
    }

    private void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            CheckClick(Input.mousePosition);
        }

        OnUpdate();
    }

    internal void CheckClick(Vector3 clickPosition)
    {
        foreach (ZendaToPlayerUIComponent comp in uiComponents)
        {
            // Components with no callback, or whose GameObject is inactive (for example, a hidden
            // button), cannot be clicked.
            if (comp.callback == null || !comp.gameObject.activeSelf)
                continue;

            // Check if the button is touched in texture
            if ((comp.GetComponent<GUITexture>() != null &&
                ZendaToPlayerHelper.HitTest(comp.GetComponent<GUITexture>(), clickPosition, 1.5f)))
            {
                comp.callback();
                return;
            }

            // Check if the button is touched in text
            if ((comp.GetComponent<GUIText>() != null &&
                ZendaToPlayerHelper.HitTest(comp.GetComponent<GUIText>(), clickPosition, 1.5f)))
            {
                comp.callback();
                return;
            }
        }

        // Check if the click area is touched
        if (clickArea != null && clickArea.HitTest(clickPosition))
        {
            if (!string.IsNullOrEmpty(ExternalURL))
            {
                OnImageAreaClicked(ExternalURL);
            }
            return;
        }

        // Clicks that no element handled go to the subclass. The bool it returns is not used here.
        OnCheckClick(Input.mousePosition);
    }

    protected void DestroyUIComponent(ZendaToPlayerUIComponent component)
    {
        if (component != null)
        {
            // Removing the component from uiComponents first keeps CheckClick from testing a
            // destroyed component.
            uiComponents.Remove(component);

            Destroy(component.gameObject);
        }
    }

    protected virtual void OnImageAreaClicked(string url)
    {
        Application.OpenURL(url);
    }

    protected virtual bool OnCheckClick(Vector3 clickPosition)
    {
        return false;
    }

    protected void LogEvent(params object[] events)
    {
        // Each event becomes a string through ToString, in order. The strings are logged together
        // with the session and PlacementId.
        string[] strEvents = new string[events.Length];
        for (int i = 0; i < events.Length; ++i)
        {
            strEvents[i] = events[i].ToString();
        }

        ZendaToEventsRecord record = new ZendaToEventsRecord(Session, PlacementId, strEvents);
        ZendaToEventLogger.Log(record);
    }

}
