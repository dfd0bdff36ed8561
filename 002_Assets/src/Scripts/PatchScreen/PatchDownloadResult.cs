// How a patch session ended; Fail is a failed transfer.
public enum PatchDownloadResult
{
	None,
	Success,
	Fail,
	Fail_DiskFull,
	Fail_PatchSpaceUnavailable,
	Fail_PatchDataEmpty,
	Fail_IncorrectHashkey,
	Fail_IncorrectManifest
}
