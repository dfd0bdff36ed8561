/*
 * The constructor reads the content's fields from its JSON dictionary. The cache path is built
 * from the creative id, content id, version and extension; Cache downloads the file there and Load
 * reads it back. The job field is set only while a Cache download runs, which IsCaching reports
 * and Abort cancels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// One file of a creative (image, video or end banner), downloaded into the creative's cache folder.
public class ZendaToContent
{
	public string ContentId { get; private set; }
	public string FileURL { get; private set; }
	public long FileSize { get; private set; }
	public string FileVersion { get; private set; }
	public Dictionary<string, string> metaData;

	readonly string creativeId;
	IOJob job;

	public ZendaToContent(string creativeId, Dictionary<string, object> json)
	{
		this.creativeId = creativeId;
		ContentId = json.TryGetDictionary<string>(ZendaToContentKey.contentId);
		FileURL = json.TryGetDictionary<string>(ZendaToContentKey.fileURL);
		FileSize = json.TryGetDictionary<long>(ZendaToContentKey.fileSize);
		FileVersion = json.TryGetDictionary<string>(ZendaToContentKey.fileVersion);
		metaData = ZendaToCreative.ToStrings(json.TryGetDictionary<Dictionary<string, object>>(ZendaToContentKey.metaData));
	}

	// ".jpg", ".mp4", ... of the file's url.
	public string FileExtension
	{
		// The query string is cut off first, so "a/clip.mp4?v=2" gives ".mp4".
		get { return Path.GetExtension(FileURL.Split('?')[0]); }
	}

	public string RelativeCachePath
	{
		// The version is part of the name, so a new version of a content is cached under a new
		// file.
		get { return ZendaToCreative.CacheFolder + creativeId + "/" + ContentId + "_" + FileVersion + FileExtension; }
	}

	public string AbsoluteCacheUri
	{
		get { return MeldaniaCache.GetAbsoluteCacheUri(RelativeCachePath); }
	}

	public bool IsCached
	{
		get { return MeldaniaCache.Exists(RelativeCachePath); }
	}

	public bool IsCaching
	{
		get { return job != null; }
	}

	// Downloads the file into the cache, then calls back with whether it is there.
	public void Cache(Action<bool> onDone)
	{
		IOInstruction instruction = new IOInstruction();
		instruction.absoluteUri = FileURL;
		instruction.relativeCachePath = RelativeCachePath;
		instruction.callback = (j) =>
		{
			// Cleared before onDone, so IsCaching is already false inside the callback.
			job = null;
			onDone(j.IsDoneSuccess);
		};
		job = UnityIO.Load(instruction);
	}

	public void Abort()
	{
		if (job != null)
		{
			job.Abort();
			job = null;
		}
	}

	// Loads the cached file.
	public void Load(Action<WWW> callback)
	{
		IOInstruction instruction = new IOInstruction();
		instruction.relativeCachePath = RelativeCachePath;
		instruction.callback = (j) =>
		{
			if (j.IsDoneSuccess)
			{
				// A failed load never calls back.
				callback(j.Asset as WWW);
			}
		};
		UnityIO.Load(instruction);
	}
}
