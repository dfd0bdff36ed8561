/*
 * Runs at most one high-priority and one low-priority creative caching job at a time and moves
 * them forward once per frame in Update. Cache appends to the low-priority queue. CacheNow aborts
 * any running jobs, puts them back at the front of their queues, and places the new creative at
 * the head of the high-priority queue. Each frame Update either starts or finishes the
 * high-priority job; the low-priority lane is handled only when neither high-priority branch
 * applies.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZendaToCreativeCacher : MonoBehaviour
{
	/// <summary>
	/// The job running in each lane; null means that lane is idle and Update may start the next
	/// queued creative.
	/// </summary>
	ZendaToCreative caching_lowPriority, caching_highPriority;
	List<ZendaToCreative> lowPriorityQueue = new List<ZendaToCreative>();
	List<ZendaToCreative> highPriorityQueue = new List<ZendaToCreative>();
		
	public void Cache(ZendaToCreative creative)
	{
		lowPriorityQueue.Add (creative);
	}

	public void CacheNow(ZendaToCreative creative)
	{
		
		
		// Abort Current caching
		if (this.caching_lowPriority != null) {
			this.caching_lowPriority.Abort ();
			// The aborted job goes back to the front of its queue, so it is picked up again and
			// Cache is called again before anything queued after it.
			lowPriorityQueue.Insert (0, this.caching_lowPriority);
			this.caching_lowPriority = null;
		}

		if (this.caching_highPriority != null) {
			this.caching_highPriority.Abort ();
			highPriorityQueue.Insert (0, this.caching_highPriority);
			this.caching_highPriority = null;
		}

		// This insert happens after the aborted high-priority job was reinserted, so the new
		// creative ends up ahead of it and starts on the next frame.
		highPriorityQueue.Insert (0, creative);
	}

	void Update()
	{
		// ===========================
		// HIGH PRIORITY CACHING
		// ===========================

		if (caching_highPriority == null && highPriorityQueue.Count > 0) {
			// Takes the head of the queue; a disposed creative is dropped without caching, and the
			// lane stays empty until the next frame.
			caching_highPriority = highPriorityQueue [0];
			highPriorityQueue.RemoveAt (0);
			if (!caching_highPriority.IsDisposed) {
				caching_highPriority.Cache ();
			} else {
				caching_highPriority = null;
			}
		} else if (caching_highPriority != null && !caching_highPriority.IsCaching) {
			// Checked only once the job has stopped caching: a ready job is done, a retryable one
			// goes back to the front to restart next frame, and any other result is dropped.
			if (caching_highPriority.IsReady) {
				caching_highPriority = null;
			} else if (caching_highPriority.ShouldRetryCache) {
				// not ready, but should retry
				highPriorityQueue.Insert (0, caching_highPriority);
				caching_highPriority = null;
			} else {
				// not ready
				caching_highPriority = null;
			}
		}
		// ===========================
		// LOW PRIORITY CACHING
		// ===========================

		else if (caching_lowPriority == null && lowPriorityQueue.Count > 0) {
			// Reached when the high-priority branches did nothing, which includes a high-priority
			// job that is still caching, so both lanes can be busy at once.
			caching_lowPriority = lowPriorityQueue [0];
			lowPriorityQueue.RemoveAt (0);
			if (!caching_lowPriority.IsDisposed) {
				caching_lowPriority.Cache ();
			} else {
				caching_lowPriority = null;
			}
		} else if (caching_lowPriority != null && !caching_lowPriority.IsCaching) {
			// Same completion rules as the high-priority lane: ready means done, retryable goes
			// back to the front, and anything else is dropped.
			if (caching_lowPriority.IsReady) {
				caching_lowPriority = null;
			} else if (caching_lowPriority.ShouldRetryCache) {
				// not ready, but should retry
				lowPriorityQueue.Insert (0, caching_lowPriority);
				caching_lowPriority = null;
			} else {
				// not ready
				caching_lowPriority = null;
			}
		}

	}


}
