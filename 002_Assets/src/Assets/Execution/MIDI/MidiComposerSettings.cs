/*
 * Stores the last project folder in PlayerPrefs, saving on every set. It also derives the full
 * path of that folder's parent directory, returning null when no folder was stored.
 */
using UnityEngine;

public static class MidiComposerSettings
{
    public static string LastProjectFolder
    {
        get => PlayerPrefs.GetString("MidiComposer_LastProjectFolder", null);
        set
        {
            PlayerPrefs.SetString("MidiComposer_LastProjectFolder", value);
            PlayerPrefs.Save();
        }
    }

    public static string LastProjectFolderParent
    {
        get
        {
            var path = LastProjectFolder;
            if(string.IsNullOrEmpty(path))
            {
                return null;
            }
            var directoryInfo = new System.IO.DirectoryInfo(path);
            return directoryInfo.Parent.FullName;
        }
    }
}
