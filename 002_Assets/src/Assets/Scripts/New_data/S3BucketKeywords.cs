/*
 * Reads bucket names from the active server's file-server settings on every access, so they follow
 * a server switch; only the ad bucket is a fixed constant.
 */
using UnityEngine;

public static class S3Buckets
{
    public static string Sequence
    {
        get { return ThapsterServers.Active.FileServer.s3bucket_sequence; }
    }
    public static string Graphic
    {
        get { return ThapsterServers.Active.FileServer.s3bucket_graphic; }
    }
    public static string Audio
    {
        get { return ThapsterServers.Active.FileServer.s3bucket_audio; }
    }
    public static string LevelBundle
    {
        get { return ThapsterServers.Active.FileServer.s3bucket_level; }
    }

    public const string Ad = "thapster-production-ad";
}
