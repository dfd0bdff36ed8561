/*
 * Holds this build's version constants and compares the built-in bundle version code with two
 * codes from the game-variables table: one for the oldest supported build and one for the newest.
 * Both checks return false whenever either table value is missing.
 */
using UnityEngine;
using System;

public static class SoftwareVersion
{
	public static readonly int betaVersion = 12;
	public static readonly bool betaLock = true;
	public static readonly Version currentVersion = new Version(3, 0);
	public static string CurrentVersionString
	{
		get { return currentVersion.Major + "." + currentVersion.Minor; }
	}
	public static readonly string currentScriptVersion = "2.0";
	public static readonly DerpInt bundleVersionCode = 3054;
    public static string CurrentVersionString_Full
    {
        get { return currentVersion.Major + "." + currentVersion.Minor + "." + bundleVersionCode; }
    }
	public static readonly bool forceFacebookSignOut = false;
	public static readonly string versionCodeName = "";

	public static int? GameVars_SupportBundleVersionCode
	{
		get { return GameVarsTable.Instance.GetValueInt("SupportBundleVersionCode"); }
	}
	public static int? GameVars_CurrentBundleVersionCode
	{
		get { return GameVarsTable.Instance.GetValueInt("CurrentBundleVersionCode"); }
	}
    public static bool IsSupportedVersion
    {
		// A build is supported when the table's minimum is at or below its own code. A minimum of
		// 3000 against 3054 gives true, and 3100 gives false.
		get { return GameVars_SupportBundleVersionCode != null && GameVars_CurrentBundleVersionCode != null && ((int)GameVars_SupportBundleVersionCode <= (int)bundleVersionCode); }
    }
	public static bool IsLastestVersion
	{
		// A build newer than the table's current code also counts as the latest.
		get { return GameVars_SupportBundleVersionCode != null && GameVars_CurrentBundleVersionCode != null && ((int)GameVars_CurrentBundleVersionCode <= (int)bundleVersionCode); }
	}
}
