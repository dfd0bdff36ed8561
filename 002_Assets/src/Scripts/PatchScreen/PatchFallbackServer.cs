/*
 * StartSession fetches a space's file list, and FileListLoaded checks it (ok flag, hash, manifest
 * version, filtered files, free disk space) before an IOJobBatch downloads the files.
 * FilesDownloaded checks each file's MD5 against its ETag and writes manifest.json, the cache list
 * that InitializingData later loads the files from. Sessions are kept one per space name. Each
 * step stores its job on the session so RemoveSession can abort it, and every failure goes through
 * Fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Meldania.Engine;
using UnityEngine;

// The patch client: asks the patch server (PatchServerConfig's endpoint, else the game's own server) whether
// patching is on and which files a patch space holds, downloads them into the cache under Patch/<space>/ and
// loads them from there.
public class PatchFallbackServer
{
	const string ManifestFile = "manifest.json";

	static PatchFallbackServer instance;
	readonly Dictionary<string, PatchSession> sessions = new Dictionary<string, PatchSession>();

	public static PatchFallbackServer Instance
	{
		get { return instance ?? (instance = new PatchFallbackServer()); }
	}

	static string Endpoint
	{
		get
		{
			string endpoint = PatchServerConfig.Instance.patchServerEndpoint;
			// An unset endpoint falls back to the second default server address.
			return string.IsNullOrEmpty(endpoint) ? ServerSettings.DefaultServerEndPoint[1] : endpoint;
		}
	}

	public void IsEnabled(Action<bool> result, Action<string> error)
	{
		UnityIO.Load(new IOInstruction
		{
			absoluteUri = Endpoint + "/patch/status.php",
			callback = job =>
			{
				WWW www = (WWW)job.Asset;
				// A failed load may carry no WWW at all, hence the fixed message.
				if (job.IsDoneFailure)
					error(www == null ? "no patch server" : www.error);
				else
					result(JsonUtility.FromJson<PatchJSON.PatchStatus>(www.text).status);
			}
		});
	}

	// Downloads the space's files (only those whose name starts with fileFilter; into cacheFolder, else Patch/<space>),
	// then calls onDownloaded, or onFailed with the session's State at Fail and its Result.
	public PatchSession StartSession(string spaceName, Action<IOJob> onDownloaded, Action<IOJob> onFailed, string fileFilter, string cacheFolder)
	{
		// Clearing first aborts a running session of the same space and keeps Add below from
		// throwing on a duplicate key.
		RemoveSession(spaceName);
		PatchSession session = new PatchSession(spaceName, string.IsNullOrEmpty(cacheFolder) ? "Patch/" + spaceName : cacheFolder, fileFilter ?? string.Empty, onDownloaded, onFailed);
		session.State = PatchDownloadState.CheckPatchFromServer;
		sessions.Add(spaceName, session);
		session.job = UnityIO.Load(new IOInstruction
		{
			absoluteUri = Endpoint + "/patch/list.php?space=" + Uri.EscapeDataString(spaceName),
			callback = job => FileListLoaded(session, job)
		});
		return session;
	}

	void FileListLoaded(PatchSession session, IOJob job)
	{
		if (job.IsDoneFailure)
		{
			Fail(session, PatchDownloadResult.Fail, job);
			return;
		}
		PatchJSON.HashData hash = JsonUtility.FromJson<PatchJSON.HashData>(((WWW)job.Asset).text);
		if (!hash.ok)
		{
			Fail(session, PatchDownloadResult.Fail_PatchSpaceUnavailable, job);
			return;
		}
		// The hash of rawData must match data; only then is rawData parsed as the file list.
		if (EncodeHelper.SimpleHash(hash.rawData) != hash.data)
		{
			Fail(session, PatchDownloadResult.Fail_IncorrectHashkey, job);
			return;
		}
		PatchJSON.PatchFileList fileList = JsonUtility.FromJson<PatchJSON.PatchFileList>(hash.rawData);
		// The inner list's version must equal the outer one's, because the cache list is stamped
		// with it.
		if (fileList == null || !fileList.ok || fileList.latestPatchVersion != hash.latestPatchVersion)
		{
			Fail(session, PatchDownloadResult.Fail_IncorrectManifest, job);
			return;
		}
		// An empty filter keeps every file, since any name starts with the empty string. A list
		// with no data ends as Fail_PatchDataEmpty.
		List<PatchJSON.PatchFile> files = fileList.data == null ? new List<PatchJSON.PatchFile>() : fileList.data.FindAll(f => f.FileName.StartsWith(session.fileFilter));
		if (files.Count == 0)
		{
			Fail(session, PatchDownloadResult.Fail_PatchDataEmpty, job);
			return;
		}

		// an older version in the cache goes; files already cached are loaded from there
		PatchJSON.PatchFileCacheList cached = LoadCacheList(session);
		// A missing cache list, or one of another version, clears the whole folder, so no file of
		// an older patch counts as cached below.
		if (cached == null || cached.latestPatchVersion != fileList.latestPatchVersion)
			FileIOHelper.DeleteDirectory(MeldaniaCache.GetFullCachePath(session.cacheFolder));
		long size = 0;
		foreach (PatchJSON.PatchFile file in files)
			size += MeldaniaCache.Exists(session.cacheFolder + "/" + file.FileName) ? 0 : file.ContentLength;
		// Measured on the drive that holds persistentDataPath.
		if (size > new DriveInfo(Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath))).AvailableFreeSpace)
		{
			Fail(session, PatchDownloadResult.Fail_DiskFull, job);
			return;
		}

		session.State = PatchDownloadState.Downloading;
		session.downloadJobBatch = new IOJobBatch(files.ConvertAll(f => new IOInstruction { absoluteUri = f.Uri, relativeCachePath = session.cacheFolder + "/" + f.FileName }),
			batch => FilesDownloaded(session, batch, files, fileList.latestPatchVersion));
		// The batch takes the list job's place, so RemoveSession aborts the downloads.
		session.job = session.downloadJobBatch;
	}

	void FilesDownloaded(PatchSession session, IOJobBatch batch, List<PatchJSON.PatchFile> files, int version)
	{
		if (batch.IsDoneFailure)
		{
			Fail(session, PatchDownloadResult.Fail, batch);
			return;
		}
		PatchJSON.PatchFileCacheList cacheList = new PatchJSON.PatchFileCacheList { latestPatchVersion = version, data = new List<PatchJSON.PatchFileCache>() };
		int i = 0;
		// The batch enumerates jobs in instruction order, which is the order of files, so
		// files[i++] matches each job.
		foreach (IOJob job in batch)
		{
			PatchJSON.PatchFile file = files[i++];
			// Md5 gives lowercase hex and the comparison is case-sensitive, so the ETag must be
			// lowercase hex too.
			if (Md5(((WWW)job.Asset).bytes) != file.ETag)
			{
				// The bad file is removed so a later session does not count it as cached.
				MeldaniaCache.Delete(job.Instruction.relativeCachePath);
				Fail(session, PatchDownloadResult.Fail_IncorrectHashkey, job);
				return;
			}
			cacheList.data.Add(new PatchJSON.PatchFileCache { FileName = file.FileName });
		}
		// Written only once every file has passed; its version is what a later session compares
		// against.
		MeldaniaCache.Cache(session.cacheFolder + "/" + ManifestFile, Encoding.UTF8.GetBytes(JsonUtility.ToJson(cacheList)));
		session.State = PatchDownloadState.Downloaded;
		session.Result = PatchDownloadResult.Success;
		session.onDownloaded(batch);
	}

	// Loads the space's cached files (their WWW urls end in Patch/<space>/<file>), hands them to onLoaded and marks
	// the session SuccessInitialize; false if the space has not been downloaded.
	public bool InitializingData(string spaceName, Action<IEnumerable<IOJob>> onLoaded)
	{
		PatchSession session;
		PatchJSON.PatchFileCacheList cached;
		// Needs a session of this space that downloaded successfully and a readable cache list;
		// otherwise nothing loads.
		if (!sessions.TryGetValue(spaceName, out session) || session.Result != PatchDownloadResult.Success || (cached = LoadCacheList(session)) == null)
			return false;
		session.State = PatchDownloadState.Initializing;
		// No absoluteUri is set, only each file's cache path.
		session.job = new IOJobBatch(cached.data.ConvertAll(f => new IOInstruction { relativeCachePath = session.cacheFolder + "/" + f.FileName }), batch =>
		{
			if (batch.IsDoneFailure)
			{
				Fail(session, PatchDownloadResult.Fail, batch);
				return;
			}
			onLoaded(batch);
			// State moves to SuccessInitialize only after onLoaded returns.
			session.State = PatchDownloadState.SuccessInitialize;
		});
		return true;
	}

	public void RemoveSession(string spaceName)
	{
		PatchSession session;
		if (spaceName == null || !sessions.TryGetValue(spaceName, out session))
			return;
		sessions.Remove(spaceName);
		if (session.job != null)
			session.job.Abort();
	}

	public void RemoveAllSession()
	{
		// Keys are copied first because RemoveSession changes the dictionary being walked.
		foreach (string spaceName in new List<string>(sessions.Keys))
			RemoveSession(spaceName);
	}

	void Fail(PatchSession session, PatchDownloadResult result, IOJob job)
	{
		// State and Result are set before onFailed, so the callback can read them.
		session.State = PatchDownloadState.Fail;
		session.Result = result;
		session.onFailed(job);
	}

	static PatchJSON.PatchFileCacheList LoadCacheList(PatchSession session)
	{
		byte[] data;
		// Null when the cache holds no manifest.
		return MeldaniaCache.Peek(session.cacheFolder + "/" + ManifestFile, out data) ? JsonUtility.FromJson<PatchJSON.PatchFileCacheList>(Encoding.UTF8.GetString(data)) : null;
	}

	static string Md5(byte[] data)
	{
		using (MD5 md5 = MD5.Create())
			return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
	}
}
