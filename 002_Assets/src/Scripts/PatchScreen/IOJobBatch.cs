/*
 * Starts one UnityIO load per instruction and routes every completion to JobDone. JobDone counts
 * down and finishes the batch once all jobs have reported, then calls the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// Several IOInstructions loaded at once through UnityIO: done when all are, failed if one failed.
public class IOJobBatch : IOJob, IEnumerable<IOJob>
{
	readonly List<IOJob> jobs = new List<IOJob>();
	readonly Action<IOJobBatch> callback;
	int remaining;

	public IOJobBatch(IEnumerable<IOInstruction> instructions, Action<IOJobBatch> callback)
	{
		this.callback = callback;
		foreach (IOInstruction instruction in instructions)
		{
			// Replaces any callback the instruction had, so completions reach the batch.
			instruction.callback = JobDone;
			jobs.Add(UnityIO.Load(instruction));
		}
		remaining = jobs.Count;
		Asset = jobs;
	}

	void JobDone(IOJob job)
	{
		// The IsDone check stops a completion that arrives after Abort from calling back.
		if (--remaining > 0 || IsDone)
			return;
		IsDone = true;
		IsDoneSuccess = jobs.TrueForAll(j => j.IsDoneSuccess);
		callback(this);
	}

	public override float Progress
	{
		get
		{
			float progress = 0f;
			foreach (IOJob job in jobs)
				progress += job.Progress / jobs.Count;
			return progress;
		}
	}

	public override void Abort()
	{
		IsDone = true;
		foreach (IOJob job in jobs)
			job.Abort();
	}

	public IEnumerator<IOJob> GetEnumerator()
	{
		return jobs.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return jobs.GetEnumerator();
	}
}
