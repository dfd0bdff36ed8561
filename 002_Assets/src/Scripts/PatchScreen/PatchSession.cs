using System;

// One patch space being checked, downloaded into the cache and loaded (see PatchFallbackServer).
public class PatchSession
{
	public readonly string spaceName;
	public PatchDownloadState State;
	public PatchDownloadResult Result;
	public IOJobBatch downloadJobBatch;

	// the space's folder in the cache, the files the session keeps and where it reports
	internal readonly string cacheFolder;
	internal readonly string fileFilter;
	internal readonly Action<IOJob> onDownloaded;
	internal readonly Action<IOJob> onFailed;
	internal IOJob job;

	internal PatchSession(string spaceName, string cacheFolder, string fileFilter, Action<IOJob> onDownloaded, Action<IOJob> onFailed)
	{
		this.spaceName = spaceName;
		this.cacheFolder = cacheFolder;
		this.fileFilter = fileFilter;
		this.onDownloaded = onDownloaded;
		this.onFailed = onFailed;
	}
}
