/*
 * Finds a reachable server for each of two server sets by trying the default endpoint and then the
 * alternative one. Start queues the candidates and begins both searches. Each candidate is probed
 * with AccountSync.CheckStatus, and a failure or a maintenance flag moves on to the next. The
 * chosen host goes into ServerSettings.ResolvedServerEndPoint, or null when the queue runs out.
 * Only set 0 reports to the caller, and only once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ServerResolve
{
	/// <summary>
	/// Static, so the message from the latest probe that declared maintenance becomes the not-found
	/// text. A healthy probe clears it.
	/// </summary>
	private static string maintenanceMessage;

	/// <summary>
	/// Candidate hosts for each server set index, tried in first-in, first-out order.
	/// </summary>
	Dictionary<int, Queue<string>> hostCandidates = new Dictionary<int, Queue<string>>();
	Action onHostFound;
	Action<string> onHostNotFound;
	bool started = false;

	public ServerResolve (Action onHostFound, Action<string> onHostNotFound)
	{
		this.onHostFound = onHostFound;
		this.onHostNotFound = onHostNotFound;
	}

	public static void Start (Action onHostFound, Action<string> onHostNotFound)
	{
		var resolver = new ServerResolve (onHostFound, onHostNotFound);
		resolver.Enqueue(0, ServerSettings.DefaultServerEndPoint[0]);
		resolver.Enqueue(0, ServerSettings.AlternativeServerEndPoint[0]);
		resolver.Enqueue(1, ServerSettings.DefaultServerEndPoint[1]);
		resolver.Enqueue(1, ServerSettings.AlternativeServerEndPoint[1]);
		resolver.SearchNextHost(0);
		resolver.SearchNextHost(1);
	}

	/// <summary>
	/// Ignored once a search has started, for empty locations and for duplicates, so identical
	/// default and alternative hosts are probed only once.
	/// </summary>
	void Enqueue (int serverSetIndex, string hostLocation)
	{
		if (started)
			return;
		
		if (string.IsNullOrEmpty (hostLocation))
			return;
		
		Queue<string> q;
		if (!hostCandidates.TryGetValue (serverSetIndex, out q))
		{
			q = new Queue<string> ();
			hostCandidates.Add (serverSetIndex, q);
		}
		
		if (q.Contains (hostLocation))
			return;
		
		q.Enqueue (hostLocation);
	}
	
	void SearchNextHost (int serverSetIndex)
	{
		started = true;
		Queue<string> q;
		if (!hostCandidates.TryGetValue (serverSetIndex, out q))
		{
			// A maintenance message takes priority over the unreachable text. The literal text
			// covers the case where Locale.Strings is not loaded yet.
			OnHostNotFound (serverSetIndex, maintenanceMessage ?? (Locale.Strings != null ? Locale.Strings.serverUnreachable : "Unable to connect to server"));
			return;
		}
		
		if (q.Count > 0)
		{
			var candidate = q.Dequeue ();
			// On failure the callback tries the next candidate, so the probes for one set run
			// strictly one after another.
			CheckHost (candidate, () =>
			{
				OnHostFound (serverSetIndex, candidate);
			}, () =>
			{
				SearchNextHost (serverSetIndex);
			});
		} else
		{
			OnHostNotFound (serverSetIndex, maintenanceMessage ?? (Locale.Strings != null ? Locale.Strings.serverUnreachable : "Unable to connect to server"));
		}
	}

	void OnHostFound (int serverSetIndex, string hostLocation)
	{
		ServerSettings.ResolvedServerEndPoint[serverSetIndex] = hostLocation;
		// Both callbacks are cleared after the first report, so the caller hears from set 0 at
		// most once. Set 1 only records its endpoint.
		if (serverSetIndex == 0 && onHostFound != null) {
			onHostFound ();
			onHostFound = null;
			onHostNotFound = null;
		}
	}
	
	void OnHostNotFound (int serverSetIndex, string errorMessage)
	{
		ServerSettings.ResolvedServerEndPoint[serverSetIndex] = null;
		if (serverSetIndex == 0 && onHostNotFound != null) {
			onHostNotFound (errorMessage);
			onHostFound = null;
			onHostNotFound = null;
		}
	}



	static void CheckHost (string hostLocation, Action onHostFound, Action onHostNotFound)
	{
		AccountSync.CheckStatus(hostLocation, (r) =>
		{
			if (r.ok)
			{
				// Server time is taken from any ok status reply, including one that declares
				// maintenance.
				DateTimeLib.ServerUnixTime = r.unixtime;
				if (r.isMaintenance.HasValue && r.isMaintenance.Value)
				{
					 maintenanceMessage = r.maintenanceMessage;
					// Maintenance declaration
					onHostNotFound();
				}else{
					maintenanceMessage = null;
					onHostFound();
				}
			}else
			{
				onHostNotFound();
			}
		});
	}
	
	/// <summary>
	/// Reads a status file split on CRLF. A second field of "1" means online, with the first field
	/// as the host. A second field of "0" with at least three fields means offline, with the third
	/// field as the message. Anything else is offline with the unreachable text.
	/// </summary>
	static void DownloadServerStatusFile (int serverSetIndex, Action<int, string> online, Action<int, string> offline)
	{
		Download.GenericDownload (ServerSettings.ServerStatusFile[serverSetIndex], false, (f) =>
		{
			string text = null;
			if (!f.HasError && f.www_downloadFile != null && !string.IsNullOrEmpty (f.www_downloadFile.text))
				text = f.www_downloadFile.text;
			f.Dispose ();
			if (!string.IsNullOrEmpty (text))
			{
				var sf = text.Split (new [] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				if (sf.Length >= 2 && sf[1] == "1")
				{
					if (online != null)
						online (serverSetIndex, sf[0]);
					return;
				}else if (sf.Length >= 3 && sf[1] == "0")
				{
					if (offline != null)
						offline (serverSetIndex, sf[2]);
					return;
				}
			}
			if (offline != null)
				offline (serverSetIndex, Locale.Strings != null ? Locale.Strings.serverUnreachable : "Unable to connect to server");
		});
	}
}
