/*
 * Runs as one persistent Unity object that owns the ad engine: Init creates it once, Awake
 * attaches the scanner, creative cacher, displayer and event logger components to it, and then
 * deletes cached creative folders untouched for three days. Ad sessions are separate GameObjects
 * created through this class and kept in activeSessions. Update removes sessions that report they
 * have ended, and sends at most one pending event log file, once per engine lifetime. The static
 * setters change targeting data only after Init has run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Meldania;
using Meldania.Engine;

public class ZendaToEngine : MonoBehaviour {

    /// <summary>
    /// Set after the first send attempt, even if no log file was ready, so later frames never try
    /// again.
    /// </summary>
    private bool SendLogOnce;

    public static ZendaToEngine Instance { get; private set; }

    public string AppId { get; private set; }
    public ZendaToGender Demography_Gender { get; private set; }
    public string Demography_Region { get; private set; }
    public int Demography_MinAge { get; private set; }
    public int Demography_MaxAge { get; private set; }

    /// <summary>
    /// A second call is ignored, so its arguments never replace those from the first call.
    /// </summary>
    public static void Init(string appId, ZendaToGender gender = ZendaToGender.Unknown, int minAge = 0, int maxAge = 0, string region = "") {
        if (Instance == null) {
            var engineGo = new GameObject("ZendaTo");
            // AddComponent runs Awake at once, so Scanner already exists when the scanner is
            // activated below, but Awake sees AppId and the demography values before they are
            // assigned.
            Instance = engineGo.AddComponent<ZendaToEngine>();
            Instance.AppId = appId;
            Instance.Demography_Gender = gender;
            Instance.Demography_MinAge = minAge;
            Instance.Demography_MaxAge = maxAge;
            Instance.Demography_Region = region;

            Instance.Scanner.SetScannerActive(true);

            // Keeps the engine and its components alive across scene loads; session objects are
            // not given this.
            DontDestroyOnLoad(engineGo);
        }
    }

    public static void SetDemography(ZendaToGender gender) {
        if (Instance != null) {
            Instance.Demography_Gender = gender;
        }
    }

    public static void SetDemography(int minAge, int maxAge) {
        if (Instance != null) {
            Instance.Demography_MinAge = minAge;
            Instance.Demography_MaxAge = maxAge;
        }
    }

    public static void SetRegion(string region) {
        if (Instance != null) {
            Instance.Demography_Region = region;
            // Only a region change resets the scanner; the demography setters above leave it
            // alone.
            Instance.Scanner.Reset();
        }
    }

    void Update() {
        // Ended sessions are queued rather than removed here, because removing from a List while
        // iterating it with foreach throws InvalidOperationException.
        foreach (var item in activeSessions) {
            if (item.IsSessionEnded) {
                removingSessions.Enqueue(item);
            }
        }

        while (removingSessions.Count > 0) {
            var session = removingSessions.Dequeue();
            // A session whose GameObject is already gone is still dropped from the list, only the
            // Destroy call is skipped.
            if (!session.IsGameObjectDestroyed) {
                Destroy(session.gameObject);
            }
            activeSessions.Remove(session);
        }

        // EventLogger is set in Awake, so in practice this send runs on the first frame after
        // creation.
        if (!SendLogOnce && EventLogger != null) {
            ZendaToEventLogger.Send();
            SendLogOnce = true;
        }
    }

    private List<ZendaToSession> activeSessions = new List<ZendaToSession>();
    private Queue<ZendaToSession> removingSessions = new Queue<ZendaToSession>();

    private ZendaToSession CreateSessionGameObject() {
        var go = new GameObject("ZendaToSession");
        var session = go.AddComponent<ZendaToSession>();
        // Registering here lets Update clean the session up and IsEnableBackbutton inspect it.
        activeSessions.Add(session);
        return session;
    }

    public ZendaToSession CreateSessionToRequestAd(ZendaToShowOption option) {
        var session = CreateSessionGameObject();

        session.SetupToRequestAd(option);

        return session;
    }

    public ZendaToSession CreateSessionWithCachedCreative(ZendaToCreative adCreative, ZendaToShowOption option) {
        var session = CreateSessionGameObject();

        session.SetupWithCachedCreative(adCreative, option);

        return session;
    }

    /// <summary>
    /// Returns false as soon as any active session's creative is an interstitial video or image;
    /// with no active sessions it returns true.
    /// </summary>
    internal bool IsEnableBackbutton() {
        foreach (var session in activeSessions) {
            if (session.AdCreative.ServerTargeting.CreativeFormat == ZendaToCreativeFormat.InterstitialVideo ||
                session.AdCreative.ServerTargeting.CreativeFormat == ZendaToCreativeFormat.InterstitialImage) {
                return false;
            }
        }
        return true;
    }

    public ZendaToScanner Scanner { get; private set; }
    public ZendaToCreativeCacher CreativeCacher { get; private set; }
    public ZendaToDisplayer Displayer { get; private set; }
    public ZendaToEventLogger EventLogger { get; private set; }

    void Awake() {
        Scanner = gameObject.AddComponent<ZendaToScanner>();
        CreativeCacher = gameObject.AddComponent<ZendaToCreativeCacher>();
        Displayer = gameObject.AddComponent<ZendaToDisplayer>();
        EventLogger = gameObject.AddComponent<ZendaToEventLogger>();

        DeleteExpiredCreatives();
    }

    /// <summary>
    /// Works in local time on both sides: a folder last accessed 3 days ago or more is deleted,
    /// while one accessed 2 days 23 hours ago is kept.
    /// </summary>
    private void DeleteExpiredCreatives() {
        string[] creativeDirs = FileIOHelper.GetDirectories(MeldaniaCache.GetFullCachePath("ZendaToCache/Contents/"), null);
        foreach (var dir in creativeDirs) {
            DateTime lastAccessedDate = System.IO.Directory.GetLastAccessTime(dir);
            if (System.DateTime.Now - lastAccessedDate >= TimeSpan.FromDays(3)) {
                FileIOHelper.DeleteDirectory(dir);
            }
        }
    }
}
