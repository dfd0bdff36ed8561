/*
 * Holds the server endpoints as two-element arrays indexed by server set. Initialize copies the
 * defaults and fallbacks from ThapsterConfig, and ServerResolve fills ResolvedServerEndPoint.
 */
using UnityEngine;
using System;

public static class ServerSettings
{
	[Obsolete]
	public static string[] ServerStatusFile = new string[2];
	public static string[] ResolvedServerEndPoint = new string[2];
	public static string[] DefaultServerEndPoint = new string[2];
	public static string[] AlternativeServerEndPoint = new string[2];
	public const int UploadLimit = 11242880;

	/// <summary>
	/// ServerResolve.Start reads the default and alternative arrays, and its Enqueue skips any
	/// entry still null.
	/// </summary>
	internal static void Initialize ()
	{
		DefaultServerEndPoint[0] = ThapsterConfig.Instance.server1;
		DefaultServerEndPoint[1] = ThapsterConfig.Instance.server2;
		AlternativeServerEndPoint[0] = ThapsterConfig.Instance.server1fallback;
		AlternativeServerEndPoint[1] = ThapsterConfig.Instance.server2fallback;
		ZendaToConfig.UsingSandbox = ThapsterConfig.Instance.isZendaToSandbox;
	}
}
