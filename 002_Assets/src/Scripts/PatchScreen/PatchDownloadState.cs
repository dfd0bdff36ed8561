// Where a patch session stands: its file list asked, its files downloading, downloaded and cached, loading, loaded, or failed.
public enum PatchDownloadState
{
	CheckPatchFromServer,
	Downloading,
	Downloaded,
	Initializing,
	SuccessInitialize,
	Fail
}
