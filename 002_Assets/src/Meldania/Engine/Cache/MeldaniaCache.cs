/*
 * Maps relative cache paths onto Application.persistentDataPath and reads, writes and deletes the
 * files there. UnityIOJob uses the same paths: it checks them for a cached copy, reads that copy
 * through the file URL, and stores downloads through Cache.
 */
global using MeldaniaCache = Meldania.Engine.Cache.MeldaniaCache;
using System.IO;
using UnityEngine;

namespace Meldania.Engine.Cache
{
    // The game's file cache under the app's data folder, addressed by relative paths.
    public static class MeldaniaCache
    {
        public static string GetFullCachePath(string relativePath)
        {
            return Path.Combine(Application.persistentDataPath, relativePath);
        }

        public static string GetAbsoluteCacheUri(string relativePath)
        {
            return ClientSettings.CreateFileUrl(GetFullCachePath(relativePath));
        }

        public static bool Exists(string relativePath)
        {
            return File.Exists(GetFullCachePath(relativePath));
        }

        /// <summary>
        /// A missing file gives false with data null; an existing empty file gives true with an
        /// empty array.
        /// </summary>
        public static bool Peek(string relativePath, out byte[] data)
        {
            string path = GetFullCachePath(relativePath);
            data = File.Exists(path) ? File.ReadAllBytes(path) : null;
            return data != null;
        }

        /// <summary>
        /// Parent folders are created first so a nested path such as "songs/a/b.ogg" can be
        /// written; an existing file is overwritten.
        /// </summary>
        public static void Cache(string relativePath, byte[] data)
        {
            string path = GetFullCachePath(relativePath);
            FileIOHelper.EnsureDirectory(path);
            File.WriteAllBytes(path, data);
        }

        public static void Delete(string relativePath)
        {
            FileIOHelper.Delete(GetFullCachePath(relativePath));
        }
    }
}
