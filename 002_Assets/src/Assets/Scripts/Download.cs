/*
 * Starts file downloads by building FileManagerTransaction objects and queuing them on
 * FileManagerWorker. For cached downloads, it first checks a local path. If the file is present
 * (and, when a size is given, the right size), the transaction reads it through a file URL.
 * Otherwise it fetches from the network and wraps the caller's callback so that successful bytes
 * are saved to the cache path first. S3 downloads send a form naming the bucket and file to a
 * server script, which supplies the location to fetch. Cache file names are prefixed with their
 * version.
 */
using Meldania.Engine;
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Download
{
    /// <summary>
    /// Plain fetch with no cache read or write. The callback receives the transaction when the
    /// worker finishes it.
    /// </summary>
    public static FileManagerTransaction GenericDownload(string url, bool isTexture, Action<FileManagerTransaction> finishCallback)
    {
        FileManagerTransaction fileManagerTransaction = new FileManagerTransaction();
        fileManagerTransaction.isTexture = isTexture;
        fileManagerTransaction.callback = finishCallback;
        fileManagerTransaction.www_downloadFile = new WWW(url);

        FileManagerWorker.Enqueue(fileManagerTransaction);

        return fileManagerTransaction;
    }




	private static string GetCacheFileName(string fileName, string fileVersion)
	{
		// Example: file "song.ogg" with version "v3" becomes "v3==song.ogg". A null or empty
		// version keeps the bare name.
		return string.IsNullOrEmpty(fileVersion) ? fileName : fileVersion + "==" + fileName;
	}

	public static bool CacheExists(string fileName, string fileVersion, string cacheLocation, long? expectedSize)
	{
		return CacheExists(GetCacheFileName(fileName, fileVersion), cacheLocation, expectedSize);
	}

	/// <summary>
	/// Any exception during the check makes the result false. When a size is given, a file of any
	/// other length counts as missing.
	/// </summary>
	public static bool CacheExists(string fileName, string cacheLocation, long? expectedSize)
	{
		bool exists = false;
		try
		{
			string cachePath = Path.Combine(cacheLocation, fileName);
			exists = File.Exists(cachePath);
			if (exists && expectedSize.HasValue)
			{
				exists = FileIOHelper.GetFileSize(cachePath) == expectedSize.GetValueOrDefault() && expectedSize.HasValue;
			}
		}
		catch { }
		return exists;
	}

	public static long GetCacheFileSize(string fileName, string fileVersion, string cacheLocation)
	{
		return GetCacheFileSize(GetCacheFileName(fileName, fileVersion), cacheLocation);
	}

	/// <summary>
	/// Returns 0 when the file is absent or the size read throws.
	/// </summary>
	public static long GetCacheFileSize(string fileName, string cacheLocation)
	{
		long fileSize = 0; 
		try
		{
			string cachePath = Path.Combine(cacheLocation, fileName);
			bool exists = File.Exists(cachePath);
			if (exists)
			{
				fileSize = FileIOHelper.GetFileSize(cachePath);
			}
		}
		catch { }
		return fileSize;
	}

	public static void DeleteCache(string fileName, string cacheLocation)
	{
		try
		{
			string cachePath = Path.Combine(cacheLocation, fileName);
			FileIOHelper.Delete(cachePath);
		}
		catch { }
	}

	public static void DeleteFacebookProfilePictureCache()
	{
		string fileName = "fbProfileImg.jpg";
		DeleteCache(fileName, ClientSettings.CacheAssetsLocation);
	}

	/// <summary>
	/// Small pictures request a square type, and large ones a 200×200 size. The current access
	/// token is appended when one exists.
	/// </summary>
	public static FileManagerTransaction FacebookProfilePicture(string facebookId, bool large, bool useCacheFile, bool deleteCache, Action<FileManagerTransaction> callback)
	{
		var url = "https://graph.facebook.com/v2.5/" + facebookId + "/picture";

		if (large)
		{
			url = url + "?width=200&height=200";
		}
		else
		{
			url = url + "?type=square";
		}

		if (Facebook.Unity.AccessToken.CurrentAccessToken != null)
		{
			url = url + "" +
						"&method=GET&" +
						"access_token=" + Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
		}

		if (useCacheFile)
		{
			// Every profile picture shares this one cache name, so deleteCache is how a different
			// or refreshed picture replaces the stored one.
			var fileName = "fbProfileImg.jpg";

			if (deleteCache)
			{
				DeleteCache(fileName, ClientSettings.CacheAssetsLocation);
			}

			return GenericDownloadWithCache(fileName, ClientSettings.CacheAssetsLocation, url, true, callback);
		}
		else
		{
			return GenericDownload(url, true, callback);
		}
	}

	public static FileManagerTransaction GenericDownloadWithCache(string fileName, string cacheLocation, string url, bool isTexture, Action<FileManagerTransaction> finishCallback)
	{
		return GenericDownloadWithCache(fileName, cacheLocation, url, isTexture, false, finishCallback);
	}

	public static FileManagerTransaction GenericDownloadWithCache(string fileName, string cacheLocation, string url, bool isTexture, bool forceDownload, Action<FileManagerTransaction> finishCallback)
	{
		FileManagerTransaction fileManagerTransaction = null;

		string cachePath = Path.Combine(cacheLocation, fileName);
		bool exists = File.Exists(cachePath);

		fileManagerTransaction = new FileManagerTransaction();
		fileManagerTransaction.isTexture = isTexture;

		// A forced download deletes the old file. exists stays true, so the branch below takes the
		// network path and overwrites the cache.
		if (exists && forceDownload)
		{
			DeleteCache(fileName, cacheLocation);
		}

        if(exists && !forceDownload) {
            fileManagerTransaction.www_downloadFile = new WWW(ClientSettings.CreateFileUrl(cachePath));
			fileManagerTransaction.isLoadFromCache = true;
			fileManagerTransaction.callback = finishCallback;
		}
		else
		{
            fileManagerTransaction.www_downloadFile = new WWW(url);
            // Saves to the cache before the caller's callback runs, so the caller sees a cached
            // file on later requests.
            fileManagerTransaction.callback = delegate(FileManagerTransaction t)
            {
                HandleCatching(t, cacheLocation, cachePath, isTexture);
                finishCallback(t);
            };
        }

		FileManagerWorker.Enqueue(fileManagerTransaction);

		return fileManagerTransaction;
	}

    public static FileManagerTransaction S3Download_Sequence(
        string s3objName,
        string fileName,
        string fileVersion,
        string cacheLocation,
        long? expectedFileSize,
        Action<FileManagerTransaction> finishCallback
        )
    {
        return S3Download(s3objName, fileName, fileVersion, S3Buckets.Sequence, false, cacheLocation, expectedFileSize, finishCallback);
    }

    public static FileManagerTransaction S3Download_Graphics(
        string s3objName,
        string fileName,
        string fileVersion,
        string cacheLocation,
        long? expectedFileSize,
        Action<FileManagerTransaction> finishCallback
        )
    {
        // Only the graphics bucket marks the transaction as a texture. The sequence, audio and
        // level-bundle wrappers pass false.
        return S3Download(s3objName, fileName, fileVersion, S3Buckets.Graphic, true, cacheLocation, expectedFileSize, finishCallback);
    }

    public static FileManagerTransaction S3Download_Audio(
        string s3objName,
        string fileName,
        string fileVersion,
        string cacheLocation,
        long? expectedFileSize,
        Action<FileManagerTransaction> finishCallback
        )
    {
        return S3Download(s3objName, fileName, fileVersion, S3Buckets.Audio, false, cacheLocation, expectedFileSize, finishCallback);
    }
    public static FileManagerTransaction S3Download_LevelBundle(
        string s3objName,
        string fileName,
        string fileVersion,
        string cacheLocation,
        long? expectedFileSize,
        Action<FileManagerTransaction> finishCallback
        )
    {
        return S3Download(s3objName, fileName, fileVersion, S3Buckets.LevelBundle, false, cacheLocation, expectedFileSize, finishCallback);
    }
    /// <summary>
    /// Returns null without queuing anything when the file name or bucket is empty. The cache path
    /// uses the versioned file name, so each version is stored separately.
    /// </summary>
    public static FileManagerTransaction S3Download(
        string s3objName, 
        string fileName,
        string fileVersion, 
        string bucket, 
        bool isTexture,
        string cacheLocation,
        long? expectedFileSize,
        Action<FileManagerTransaction> finishCallback
        )
    {
        //invalid params
        if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(bucket))
        {
            return null;
        }

        //build request
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("bucket", bucket);
        if (!string.IsNullOrEmpty(s3objName)) wwwForm.AddField("obj", s3objName);
        wwwForm.AddField("filename", fileName);
        if(!string.IsNullOrEmpty(fileVersion)) wwwForm.AddField("fileversion", fileVersion);

        //create local path, and detect if we got the file already
        string cachePath = null;
        bool exists = false;
        {
            //local path
            cachePath = Path.Combine(cacheLocation, GetCacheFileName(fileName, fileVersion));

            //test if exists
            exists = FileIOHelper.FileExists(cachePath);
            exists = File.Exists(cachePath);
            if (exists && expectedFileSize.HasValue)
            {
                //compare with expected size from MANIFEST
                long fileSize = FileIOHelper.GetFileSize(cachePath);
                // A cached file whose length differs from the manifest size is treated as corrupt
                // and deleted, which forces a fresh download.
                exists = fileSize == expectedFileSize && expectedFileSize.HasValue;

                if (!exists)
                {
                    //delete corrupt file
                    FileIOHelper.Delete(cachePath);
                }
            }
        }

        //create file wrapper
        FileManagerTransaction fileManager = new FileManagerTransaction();
        fileManager.isTexture = isTexture;

        //file found? give it right away
        if (exists)
        {
            fileManager.www_downloadFile = new WWW(ClientSettings.CreateFileUrl(cachePath));
            fileManager.isLoadFromCache = true;
            fileManager.callback = finishCallback;
        }

        //file not found? gotta download
        else
        {
            // The worker first posts the form to this server script to learn the file's location,
            // then downloads it.
            string finalUrl = ServerSettings.ResolvedServerEndPoint[1] + "/" + ServerScripts.S3DlUrl;

            fileManager.locationRequestUrl = finalUrl;
            fileManager.locationRequestWwwForm = wwwForm;
            fileManager.callback = delegate(FileManagerTransaction t)
            {
                HandleCatching(t, cacheLocation, cachePath, isTexture);
                finishCallback(t);
            };
        }

        //add to queue
        FileManagerWorker.Enqueue(fileManager);

        //return wrapper
        return fileManager;
    }

    /// <summary>
    /// Writes the downloaded bytes only when the transaction has no error, so a failed fetch never
    /// replaces a cached file. The directory is created first when needed.
    /// </summary>
    private static void HandleCatching(FileManagerTransaction t, string cacheLocation, string cachePath, bool isTexture)
    {
        //caching
        if (!t.HasError) {
            FileIOHelper.EnsureDirectory(cachePath);
            FileIOHelper.Save(cachePath, t.www_downloadFile.bytes);
        }
    }
}
