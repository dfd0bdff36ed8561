/*
 * Plain serializable classes that mirror the patch server's JSON replies and a locally kept cache
 * list. They are nested under one container and have no behaviour of their own.
 */
using UnityEngine;
using System.Collections.Generic;

public class PatchJSON
{
    /// <summary>
    /// Marked Serializable so that serializers which need the attribute on nested classes, such as
    /// Unity's JsonUtility, will fill its public fields.
    /// </summary>
    [System.Serializable]
    public class PatchFileList
    {
        public bool ok;
        /// <summary>
        /// PatchFileCacheList carries a field of the same name, so both lists can record which
        /// patch version they describe.
        /// </summary>
        public int latestPatchVersion;
        public List<PatchFile> data;
    }

    [System.Serializable]
    public class PatchFile
    {
        public string FileName;
        public string Key;
        public int ContentLength;
        public string ContentType;
        public string ETag;
        public string LastModified;
        public string Uri;
    }

    [System.Serializable]
    public class HashData
    {
        public string rawData;
        public string data;
        public int latestPatchVersion;
        public bool ok;
        /// <summary>
        /// The error fields sit beside ok and data, so one reply shape can carry either a result or
        /// a failure.
        /// </summary>
        public bool error;             
        public int errorcode;          
        public string message;         
    }

    [System.Serializable]
    public class PatchFileCacheList
    {
        public int latestPatchVersion;
        public List<PatchFileCache> data;
    }

    [System.Serializable]
    public class PatchFileCache
    {
        public string FileName;
    }

    [System.Serializable]
    public class PatchStatus
    {
        public bool status;
    }
}
