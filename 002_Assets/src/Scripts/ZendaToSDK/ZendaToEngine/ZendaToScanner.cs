/*
 * Fetches ad creatives through scan requests, passes each one to the ZendaToCreativeCacher on the
 * same GameObject, and serves cached ones to callers by matching them against the caller's
 * targeting. Update drives the cycle each frame. It promotes cached creatives to the ready list
 * and starts an automatic scan when nothing is caching or ready. It also sends a targeted request
 * queued by HasReadyCreative once ScanQueuedRequest has armed it and its delay has run out.
 * Responses arrive at ScanResultHandle, which pauses automatic scanning when no scanned creative
 * is left.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class ZendaToScanner : MonoBehaviour {

    private bool IsScannerActive = false;
    /// <summary>
    /// Starts at 0, so the first eligible frame scans at once; after each scan it is reset to one
    /// second.
    /// </summary>
    private float delayTime;

    private ZendaToScanRequest scanRequest;
    /// <summary>
    /// Holds at most one pending targeted request, and each new one from HasReadyCreative replaces
    /// it.
    /// </summary>
    public ZendaToScanRequest QueueRequest;
    private float ScanQueueDelay;
    private bool ScanQueueReady = false;

    private ZendaToCreativeCacher cacher;

    void Start() {
        cacher = gameObject.GetComponent<ZendaToCreativeCacher>();
    }

    internal void SetScannerActive(bool active) {
        IsScannerActive = active;
    }

    public bool IsPausing { get; private set; }

    public void Pause() {
        IsPausing = true;
    }

    public void Resume() {
        IsPausing = false;
    }

    /// <summary>
    /// Clears the creative lists and the in-flight request, but leaves QueueRequest,
    /// IsScannerActive and delayTime as they are.
    /// </summary>
    public void Reset() {
        cachingCreatives.Clear();
        scannedCreatives.Clear();
        readyCreatives.Clear();
        toRemoveCaching.Clear();
        ignoredTargeting.Clear();

        scanRequest = null;
        IsPausing = false;
    }

    /// <summary>
    /// A creative enters scannedCreatives and cachingCreatives together and moves to readyCreatives
    /// once the cacher reports it ready. It leaves scannedCreatives when pulled or when caching
    /// fails.
    /// </summary>
    private List<ZendaToCreative> scannedCreatives = new List<ZendaToCreative>();
    private List<ZendaToCreative> cachingCreatives = new List<ZendaToCreative>();
    private List<ZendaToCreative> readyCreatives = new List<ZendaToCreative>();

    /// <summary>
    /// Update collects finished creatives here because cachingCreatives cannot change while it is
    /// being enumerated.
    /// </summary>
    private Queue<ZendaToCreative> toRemoveCaching = new Queue<ZendaToCreative>();
    /// <summary>
    /// Records targetings already queued, so repeated calls for the same one queue only once; an
    /// entry is removed when a response for it brings creatives.
    /// </summary>
    private List<ZendaToTargeting> ignoredTargeting = new List<ZendaToTargeting>();

    private ZendaToCreative SearchReadyCreative(ZendaToShowOption option) {
        // Sorts readyCreatives in place by ascending IsFirstOrder score, so later callers also see
        // this order, and then returns the first match.
        readyCreatives.Sort((creativeA, creativeB) => {
            return option.ClientTargeting.IsFirstOrder(creativeA.ServerTargeting) - option.ClientTargeting.IsFirstOrder(creativeB.ServerTargeting);
        });

        foreach (var creative in readyCreatives) {
            if (option == null || option.ClientTargeting.IsMatchWithServerTargeting(creative.ServerTargeting)) {
                return creative;
            }
        }

        return null;
    }

    public bool HasReadyCreative(ZendaToShowOption option) {
        var creative = SearchReadyCreative(option);
        // With no match, or a match that is no longer ready, a targeted request is queued once per
        // targeting; it is sent only after ScanQueuedRequest arms it.
        if (creative == null || creative.IsReady == false) {
            if(ignoredTargeting.Contains(option.ClientTargeting) == false) {
                var placementId = option.ClientTargeting.PlacementIds[0];
                ignoredTargeting.Add(option.ClientTargeting);
                AddQueueRequest(option);
            }
        }
        return creative != null;
    }

    public ZendaToCreative[] GetAllCreatives(string placementId, ZendaToShowOption option) {
        option = option ?? ZendaToShowOption.Default;
        if (!string.IsNullOrEmpty(placementId)) {
            // Adds the placement to the option's own list, so the passed option object is changed.
            option.ClientTargeting.PlacementIds.Add(placementId);
        }

        readyCreatives.Sort((creativeA, creativeB) => {
            return option.ClientTargeting.IsFirstOrder(creativeA.ServerTargeting) - option.ClientTargeting.IsFirstOrder(creativeB.ServerTargeting);
        });

        var allMatchingCreatives = new List<ZendaToCreative>();
        foreach (var creative in readyCreatives) {
            if (option == null || option.ClientTargeting.IsMatchWithServerTargeting(creative.ServerTargeting)) {
                allMatchingCreatives.Add(creative);
            }
        }

        return allMatchingCreatives.ToArray();
    }

    public ZendaToCreative PullReadyCreative(ZendaToShowOption option) {
        var creative = SearchReadyCreative(option);
        if (creative == null) {
            return null;
        }

        // Removing it from both lists keeps it from being offered again.
        readyCreatives.Remove(creative);
        scannedCreatives.Remove(creative);
        return creative;
    }

    private int SortByScanOrder(ZendaToCreative a, ZendaToCreative b) {
        return a.scanOrder - b.scanOrder;
    }

    void Update() {
        foreach (var creative in cachingCreatives) {
            if (creative.IsReady) {
                if (!readyCreatives.Contains(creative)) {
                    readyCreatives.Add(creative);
                }

                toRemoveCaching.Enqueue(creative);
            } else if (creative.IsFailToCache) {
                scannedCreatives.Remove(creative);
                toRemoveCaching.Enqueue(creative);
            } else {
                // waiting for the cache to complete
            }
        }

        while (toRemoveCaching.Count > 0) {
            var creative = toRemoveCaching.Dequeue();
            cachingCreatives.Remove(creative);
        }

        // Automatic scans run only when the scanner is active, not paused, has no request in
        // flight and has nothing caching or ready. At 60 fps the one-second delay lasts about 60
        // eligible frames.
        if (cachingCreatives.Count == 0 && readyCreatives.Count == 0 && IsScanning == false && IsPausing == false && IsScannerActive) {
            if (delayTime > 0) {
                delayTime -= Time.deltaTime;
            } else {
                Scan();
                delayTime = 1f;
            }
        }
        if (QueueRequest != null && ScanQueueReady == true) {
            if (ScanQueueDelay > 0) {
                ScanQueueDelay -= Time.deltaTime;
            } else {
                // The flag and field are cleared here, so the queued request is sent once.
                ScanQueueReady = false;
                QueueRequest.MakeRequest(ScanResultHandle);
                QueueRequest = null;
            }
        }
    }

    public bool IsScanning {
        get {
            return scanRequest != null;
        }
    }

    private void Scan() {
        if (scanRequest != null) {
            return;
        }

        scanRequest = new ZendaToScanRequest();
        scanRequest.MakeRequest(ScanResultHandle, 0);
    }

    private void AddQueueRequest(ZendaToShowOption option) {
        QueueRequest = new ZendaToScanRequest(option);
    }
	public void ScanQueuedRequest(float delay = 0)
	{
	    if (QueueRequest != null)
	    {
		ScanQueueDelay = delay;
		ScanQueueReady = true;
	    }
	}
    private void ScanResultHandle(ZendaToScanResponse response) {
        if (response.ok) {
            // When the request's targeting is in ignoredTargeting, an empty result returns here,
            // before scanRequest is cleared and before the pause check.
            if (ignoredTargeting.Contains(response.request.defaultTargeting) == true) {
                if (response.creatives.Length > 0) {
                    ignoredTargeting.Remove(response.request.defaultTargeting);
                } else {
                    return;
                }
            }

            foreach (var creative in response.creatives) {
                scannedCreatives.Add(creative);
            }

            foreach (var creative in response.creatives) {
                // Caching starts for each creative, and Update later moves it to ready or drops it
                // on failure.
                cacher.Cache(creative);
                cachingCreatives.Add(creative);
            }
        } else if (response.error) {

        }

        // Cleared for ok and failed responses alike, which lets Update start the next automatic
        // scan.
        scanRequest = null;

        // Pausing stops automatic scans until Resume or Reset is called.
        if (scannedCreatives.Count == 0) {
            Pause();
        }
    }

}
