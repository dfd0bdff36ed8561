using System;
using System.Collections.Generic;
using UnityEngine;
using Meldania.Engine;
using System.IO;

//NOTE: this is a save file that save the 'version' of what we currently had during play time
//      we often refer to 'manifest' because most of our data (assets, playlist, ...) are stored as this format
//      to serve game versioning sing Database
//      -> so no need to add any metadata about file version to the saved file since we already had

public static class DownloadManifest
{
    private const string FILE_NAME = "manifest.txt";
  
    /// <summary>
    /// Returns null when the file is missing or its JSON is not an object.
    /// </summary>
    public static Dictionary<string, object> Read(string folder)
    {
        string path = GetManifestPath(folder);
        if (!FileIOHelper.FileExists(path))
        {
            return null;
        }

        StreamReader reader = File.OpenText(path);
        string json = reader.ReadToEnd();
        reader.Close();
        reader.Dispose();

        return MiniJSON.Deserialize(json) as Dictionary<string, object>;
    }

    public static System.Object Read(string folder, string key)
    {
        Dictionary<string, object> content = Read(folder);
        if (content == null) return null;
        if (!content.ContainsKey(key)) return null;
        return content[key];
    }

    public static void Write(string folder, string key, string value)
    {
        Write(folder, new KeyValuePair<string, string>(key, value));
    }

    /// <summary>
    /// Replaces the whole file: keys not passed in are dropped. Duplicate keys make Dictionary.Add
    /// throw before anything is written. An empty call leaves the existing file untouched.
    /// </summary>
    public static void Write(string folder, params KeyValuePair<string, string>[] values)
    {
        if (values == null || values.Length == 0) return;

        //build file content
        Dictionary<string, string> content = new Dictionary<string, string>();
        foreach (KeyValuePair<string, string> item in values)
        {
            content.Add(item.Key, item.Value);
        }

        //serialize file content
        string json = MiniJSON.Serialize(content);

        //write to file
        string path = GetManifestPath(folder);
        FileIOHelper.EnsureDirectory(path);

        StreamWriter writer = File.CreateText(path);
        writer.Write(json);
        writer.Close();
        writer.Dispose();
    }

    private static string GetManifestPath(string folder)
    {
        return Path.Combine(folder, FILE_NAME);
    }
}
