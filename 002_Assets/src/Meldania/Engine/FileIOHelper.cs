/*
 * Thin wrappers over System.IO that turn a missing file or folder into a quiet default: nothing
 * deleted, an empty list, a size of 0. Only Save touches the disk without such a check.
 */
using System.IO;

namespace Meldania.Engine
{
    // File and folder chores of the caches; a missing file or folder is no error.
    public static class FileIOHelper
    {
        // Creates the folder that will hold the given file path ("a/b/" creates a/b).
        public static void EnsureDirectory(string filePath)
        {
            // A bare file name such as "x.bin" has an empty directory part, so nothing is created.
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
        }

        public static void DeleteDirectory(string directory)
        {
            // Deletes the folder and everything under it.
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }

        public static string[] GetDirectories(string directory, string searchPattern)
        {
            // A null pattern matches every entry; a missing folder gives an empty array instead of
            // an exception.
            return Directory.Exists(directory) ? Directory.GetDirectories(directory, searchPattern ?? "*") : new string[0];
        }

        public static string[] GetFiles(string directory, string searchPattern)
        {
            return Directory.Exists(directory) ? Directory.GetFiles(directory, searchPattern ?? "*") : new string[0];
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public static long GetFileSize(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        public static void Save(string path, byte[] bytes)
        {
            // Does not create the folder; File.WriteAllBytes throws when it is missing, so
            // EnsureDirectory must come first for new folders.
            File.WriteAllBytes(path, bytes);
        }

        public static void Delete(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }
    }
}
