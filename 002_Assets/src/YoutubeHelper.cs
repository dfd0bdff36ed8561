/*
 * Turns a video id or URL into a playable download address and loads the media through the
 * engine's IO layer under cache paths. Cache file names are built from id, resolution, bitrate and
 * extension, so a cached file is found only when all four match the preset. Resolution uses the
 * YoutubeExtractor format list, walks the preset's fallback chain, then checks the address with a
 * HEAD request. Any miss falls back to a relay address that is checked the same way. Async
 * requests run the blocking lookup on a background thread owned by a temporary GameObject, which
 * polls it each frame, times it out and retries.
 */
using System;
using UnityEngine;
using System.IO;
using System.Net;
using UnityEngine.UI;
using Meldania.Engine;
using System.Linq;
using System.Collections.Generic;

namespace Meldania.Extra
{
    public static class Youtube
    {
        /// <summary>
        /// Only the video file name for the preset is checked, so an audio-only file written by
        /// CacheVideo_Audio is not found here.
        /// </summary>
        public static bool HasCache(string videoId, YoutubeQualityPreset quality)
        {
            string path = GetFullCachePath(videoId, quality);
            return FileIOHelper.FileExists(path);
        }

        public static string GetRelativeCachePathRoot()
        {
            return "YoutubeCache";
        }

        /// <summary>
        /// Example: id abc at 360, 96 and .mp4 gives YoutubeCache/abc_360_96.mp4. The extension
        /// must carry its own leading dot, because nothing adds one.
        /// </summary>
        public static string GetRelativeCachePath(string videoId, int videoResolution, int audioBitRate, string videoExtension)
        {
            return GetRelativeCachePathRoot() + "/" + videoId + "_" + videoResolution + "_" + audioBitRate + videoExtension;
        }

        /// <summary>
        /// The audio name leaves out the resolution: id abc at 96 with .mp3 gives
        /// YoutubeCache/abc_96.mp3, so every video preset with the same bitrate maps to one audio
        /// file.
        /// </summary>
        public static string GetRelativeCachePath_Audio(string videoId, int audioBitRate, string audioExtension)
        {
            return GetRelativeCachePathRoot() + "/" + videoId + "_" + audioBitRate + audioExtension;
        }

        public static string GetFullCachePath(string videoId, YoutubeQualityPreset quality)
        {
            return GetFullCachePath(videoId, quality.videoResolution, quality.audioBitrate, quality.videoExtension);
        }

        public static string GetFullCachePath(string videoId, int videoResolution, int audioBitRate, string videoExtension)
        {
            return MeldaniaCache.GetFullCachePath(GetRelativeCachePath(videoId, videoResolution, audioBitRate, videoExtension));
        }

        public static string GetAbsoluteCacheUri(string videoId, YoutubeQualityPreset quality)
        {
            return GetAbsoluteCacheUri(videoId, quality.videoResolution, quality.audioBitrate, quality.videoExtension);
        }

        public static string GetAbsoluteCacheUri(string videoId, int videoResolution, int audioBitRate, string videoExtension)
        {
            return MeldaniaCache.GetAbsoluteCacheUri(GetRelativeCachePath(videoId, videoResolution, audioBitRate, videoExtension));
        }

        /// <summary>
        /// If the file is on disk it is loaded from the cache path. Otherwise the address is
        /// resolved asynchronously and set as absoluteUri on the same instruction. The callback
        /// receives the relative cache path on success or null on failure, and onJobCreated
        /// receives the IOJob once it exists.
        /// </summary>
        public static void CacheVideo(string videoId, YoutubeQualityPreset preset, Action<string> callback, Action<IOJob> onJobCreated, bool alternative = false)
        {
            string path = MeldaniaCache.GetFullCachePath(GetRelativeCachePath(videoId, preset.videoResolution, preset.audioBitrate, preset.videoExtension));
            if (File.Exists(path))
            {
                // direct load
                var ins = CreateLoadCachedVideoInstruction(videoId, preset, callback);
                var job = UnityIO.Load(ins);
                if (onJobCreated != null) onJobCreated(job);
            }
            else
            {
                // This lambda runs later, from RequestVideoBehaviour.Update on the main thread,
                // after any retries. url may be null when every attempt failed, and the
                // instruction is still built and loaded with it.
                RequestVideoAsync(videoId, preset, url => {
                    var ins = CreateLoadCachedVideoInstruction(videoId, preset, callback);
                    ins.absoluteUri = url;
                    var job = UnityIO.Load(ins);
                    if (onJobCreated != null) onJobCreated(job);
                }, alternative);
            }
        }

        /// <summary>
        /// Unlike CacheVideo, the lookup here runs on the calling thread. The load is started only
        /// from the downloader's DownloadFinished event, once the mp3 has been written to the cache
        /// path.
        /// </summary>
        public static void CacheVideo_Audio(string videoId, YoutubeQualityPreset preset, Action<string> callback, Action<IOJob> onJobCreated, bool alternative = false)
        {
            string path = MeldaniaCache.GetFullCachePath(GetRelativeCachePath_Audio(videoId, preset.audioBitrate, ".mp3"));
            if (File.Exists(path))
            {
                // direct load
                var ins = CreateLoadCachedVideoInstruction_Audio(videoId, preset, callback);
                var job = UnityIO.Load(ins);
                if (onJobCreated != null) onJobCreated(job);
            }
            else
            {
                YoutubeExtractor.VideoInfo videoInfo;
                // The overload with an out VideoInfo is used because AudioDownloader works from
                // the extractor's VideoInfo, not from a URL. A relay result comes back with a null
                // VideoInfo, so it ends in the failure branch below.
                Youtube.RequestVideo(videoId, preset, out videoInfo);
                if (videoInfo != null)
                {
                    // The YoutubeCache folder is created first so the downloader can create its
                    // file at path.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    var downloader = new YoutubeExtractor.AudioDownloader(videoInfo, path, "mp3");
                    // The handler is attached before Execute so that the finish event cannot be
                    // missed.
                    downloader.DownloadFinished += (sender, e) => {
                        var ins = CreateLoadCachedVideoInstruction_Audio(videoId, preset, callback);
                        var job = UnityIO.Load(ins);
                        if (onJobCreated != null) onJobCreated(job);
                    };
                    downloader.Execute();
                }
                else
                {
                    // On failure both callbacks get null, a null job and a null path, so callers
                    // must accept null in each.
                    if (onJobCreated != null) onJobCreated(null);
                    callback(null);
                }
            }
        }

        /// <summary>
        /// The callback captures ins so it reports the same relative path that was loaded. Any job
        /// that did not finish successfully maps to null.
        /// </summary>
        static IOInstruction CreateLoadCachedVideoInstruction(string videoId, YoutubeQualityPreset preset, Action<string> callback)
        {
            var ins = new IOInstruction();
            ins.relativeCachePath = GetRelativeCachePath(videoId, preset.videoResolution, preset.audioBitrate, preset.videoExtension);
            ins.callback = job => {
                if (job.IsDoneSuccess) callback(ins.relativeCachePath);
                else callback(null);
            };
            return ins;
        }

        static IOInstruction CreateLoadCachedVideoInstruction_Audio(string videoId, YoutubeQualityPreset preset, Action<string> callback)
        {
            var ins = new IOInstruction();
            ins.relativeCachePath = GetRelativeCachePath_Audio(videoId, preset.audioBitrate, ".mp3");
            ins.callback = job => {
                if (job.IsDoneSuccess) callback(ins.relativeCachePath);
                else callback(null);
            };
            return ins;
        }

        /// <summary>
        /// Builds an instruction without starting it. When the file is cached only the relative
        /// path is set; otherwise the address is resolved synchronously here, blocking the caller,
        /// and a failed lookup leaves absoluteUri null. The IOJob callback is passed through
        /// unchanged.
        /// </summary>
        public static IOInstruction CreateIOInstructionAutoCache(string videoId, YoutubeQualityPreset preset, Action<IOJob> callback, bool alternative = false)
        {
            // NOTE: since this is a workaround, let's use a global way instead of per thread callbacks
            ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;

            var ins = new IOInstruction();
            ins.relativeCachePath = GetRelativeCachePath(videoId, preset.videoResolution, preset.audioBitrate, preset.videoExtension);
            string path = MeldaniaCache.GetFullCachePath(ins.relativeCachePath);
            if (!File.Exists(path))
            {
                string cached = RequestVideo(videoId, preset, alternative);
                ins.absoluteUri = cached;
            }
            ins.callback = callback;
            return ins;
        }

        /// <summary>
        /// Returns at once. The callback fires later on the main thread with a URL or null, and the
        /// helper GameObject is destroyed right after it.
        /// </summary>
        public static void RequestVideoAsync(string urlOrId, YoutubeQualityPreset preset, Action<string> callback, bool alternative = false)
        {
            // NOTE: since this is a workaround, let's use a global way instead of per thread callbacks
            ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;

            GameObject go = new GameObject("RequestVideoAsync");
            RequestVideoBehaviour co = go.AddComponent<RequestVideoBehaviour>();
            RequestVideoThreadParameter param = new RequestVideoThreadParameter {
                urlOrId = urlOrId,
                preset = preset,
                callback = callback,
                alternative = alternative
            };
            co.Request(param);
        }

        /// <summary>
        /// The relay is asked for the preset key, for example 360p. Its address is returned only if
        /// a HEAD request reports a non-empty video response, and nothing is downloaded here.
        /// </summary>
        public static string RequestVideoAlternative(string videoId, YoutubeQualityPreset preset)
        {
            string url = "http://relay.videoproxy.example/api/video/" + videoId + "?res=" + preset.key;
            if (IsValidVideoFileHeader(url))
                return url;
            return null;
        }

        public static string RequestVideo(string urlOrId, YoutubeQualityPreset preset, bool forceAlternative = false)
        {
            YoutubeExtractor.VideoInfo videoInfo;
            return RequestVideo(urlOrId, preset, out videoInfo, forceAlternative);
        }

        /// <summary>
        /// Steps in order: the relay when forced, the extractor list with the preset fallback
        /// chain, decryption when flagged, a HEAD check, and the relay for any miss.
        /// resultVideoInfo is non-null only when the extractor's own address is returned.
        /// </summary>
        public static string RequestVideo(string urlOrId, YoutubeQualityPreset preset, out YoutubeExtractor.VideoInfo resultVideoInfo, bool forceAlternative = false)
        {
            // Kept because urlOrId may be rewritten into a watch URL below, while the relay needs
            // the value the caller passed.
            string origUrlOrId = urlOrId;

            if (forceAlternative)
            {
                resultVideoInfo = null;
                return RequestVideoAlternative(urlOrId, preset);
            }
            
            Uri uriResult;
            // Only absolute http or https strings count as URLs; anything else, including other
            // schemes, is treated as a bare video id.
            bool isUrl = Uri.TryCreate(urlOrId, UriKind.Absolute, out uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
            if (!isUrl)
            {
                urlOrId = "https://youtube.com/watch?v=" + urlOrId;
            }

            // The list is materialized once and reused for every preset the fallback loop tries.
            IEnumerable<YoutubeExtractor.VideoInfo> videoInfos = YoutubeExtractor.DownloadUrlResolver.GetDownloadUrls(urlOrId, false);
            List<YoutubeExtractor.VideoInfo> list = videoInfos.ToList();

            YoutubeExtractor.VideoInfo videoInfo = Search(list, preset);
            // Follows fallbackPreset links: a miss at 720p tries 360p, then 240p, then 144p, which
            // has no link and ends the loop. Get throws if a link names an unknown key.
            while (videoInfo == null && !string.IsNullOrEmpty(preset.fallbackPreset))
            {
                preset = YoutubeQualityPreset.Get(preset.fallbackPreset);
                videoInfo = Search(list, preset);
            }

            if (videoInfo == null)
            {
                resultVideoInfo = null;
                // preset is now the last one tried in the chain, so after a full walk from 720p
                // the relay is asked for 144p, not the quality first requested.
                return RequestVideoAlternative(origUrlOrId, preset);
            }

            // Decryption updates the VideoInfo in place, so it must run before the header check
            // reads DownloadUrl.
            if (videoInfo.RequiresDecryption)
            {
                YoutubeExtractor.DownloadUrlResolver.DecryptDownloadUrl(videoInfo);
            }

            if (!IsValidVideoFileHeader(videoInfo.DownloadUrl))
            {
                resultVideoInfo = null;
                return RequestVideoAlternative(origUrlOrId, preset);
            }

            resultVideoInfo = videoInfo;
            return videoInfo.DownloadUrl;
        }

        /// <summary>
        /// Returns the first entry whose extension, resolution and audio bitrate all match exactly.
        /// The extractor's order decides between duplicates, and near matches are never accepted.
        /// </summary>
        static YoutubeExtractor.VideoInfo Search(List<YoutubeExtractor.VideoInfo> list, YoutubeQualityPreset preset)
        {
            foreach(var vid in list)
            {
                if (vid.VideoExtension == preset.videoExtension && vid.Resolution == preset.videoResolution && vid.AudioBitrate == preset.audioBitrate)
                    return vid;
            }
            return null;
        }

        /// <summary>
        /// Only the reply headers are fetched. The URL passes when the length is non-zero and the
        /// content type contains video; a length of -1, meaning unknown, still passes. Any
        /// exception, such as a bad URL, an error status or a missing content type, gives false.
        /// </summary>
        static bool IsValidVideoFileHeader(string url)
        {
            try
            {
                var webRequest = WebRequest.Create(url);
                webRequest.Method = "HEAD";
                using (WebResponse webResponse = webRequest.GetResponse())
                {
                    if (webResponse.ContentLength == 0 || !webResponse.ContentType.Contains("video"))
                        return false;
                    return true;
                }
            }
            catch (Exception)
            {
                // Exception doing HTTP request
                return false;
            }
        }

        /// <summary>
        /// It is installed through ServicePointManager, so once set it applies to every HTTPS
        /// request in the process. A name mismatch, a missing certificate or a null chain is
        /// rejected at once. For each chain status other than unknown revocation, the chain is
        /// rebuilt with online revocation checks that ignore unknown revocation, and a failed
        /// rebuild rejects. A chain whose only problem is unknown revocation is accepted.
        /// </summary>
        static bool MyRemoteCertificateValidationCallback(System.Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            bool isOk = true;

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
            {
                if ((sslPolicyErrors & (System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch | System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable)) != 0 || chain == null)
                    return false;

                for (int i = 0; i < chain.ChainStatus.Length; i++)
                {
                    if (chain.ChainStatus[i].Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.RevocationStatusUnknown)
                    {
                        chain.ChainPolicy.RevocationFlag = System.Security.Cryptography.X509Certificates.X509RevocationFlag.EntireChain;
                        chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.Online;
                        // Fetching revocation data for the rebuild is limited to one minute.
                        chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                        chain.ChainPolicy.VerificationFlags = System.Security.Cryptography.X509Certificates.X509VerificationFlags.IgnoreEndRevocationUnknown
                            | System.Security.Cryptography.X509Certificates.X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
                            | System.Security.Cryptography.X509Certificates.X509VerificationFlags.IgnoreRootRevocationUnknown;

                        bool chainIsValid = chain.Build((System.Security.Cryptography.X509Certificates.X509Certificate2)certificate);
                        if (!chainIsValid)
                        {
                            isOk = false;
                        }
                    }
                }
            }
            return isOk;
        }

        /// <summary>
        /// Carries one request to the worker thread and is reused across retries, which change
        /// alternative between attempts. Dispose only drops references.
        /// </summary>
        class RequestVideoThreadParameter
        {
            public string urlOrId;
            public YoutubeQualityPreset preset;
            public Action<string> callback;
            public bool alternative;

            public void Dispose()
            {
                urlOrId = null;
                preset = null;
                callback = null;
            }
        }

        /// <summary>
        /// The worker thread writes result and done, and Update reads them on the main thread. The
        /// thread field marks the current attempt, so a timed-out thread cannot overwrite a later
        /// attempt's answer.
        /// </summary>
        class RequestVideoBehaviour : MonoBehaviour
        {
            System.Threading.Thread thread;
            RequestVideoThreadParameter param;
            bool done;
            string result;

            /// <summary>
            /// Seconds per attempt. With RETRY at 2 there are up to three attempts, about 36
            /// seconds, before the callback runs with null.
            /// </summary>
            const float TIMEOUT = 12;
            const int RETRY = 2;

            float timeCount;
            int tryIndex;

            /// <summary>
            /// Each call starts a new background thread and replaces thread; the check in
            /// RequestVideoThread uses this to tell older threads they are abandoned.
            /// </summary>
            public void Request(RequestVideoThreadParameter param)
            {
                this.param = param;
                thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(RequestVideoThread));
                thread.Priority = System.Threading.ThreadPriority.Highest;
                thread.IsBackground = true;
                thread.Start(param);
            }

            void RequestVideoThread(object obj)
            {
                var param = obj as RequestVideoThreadParameter;
                string url = Youtube.RequestVideo(param.urlOrId, param.preset, param.alternative);
                if (System.Threading.Thread.CurrentThread != thread) return; // abandoned after its timeout
                result = url;
                done = true;
            }

            // Update is called once per frame
            void Update()
            {
                // Time.deltaTime is scaled game time, so a timeScale of 0 stops the timeout from
                // advancing.
                timeCount += Time.deltaTime;
                if (timeCount >= TIMEOUT)
                {
                    thread = null; // .NET cannot abort a thread: it is left to end, its answer unused
                    done = true;
                }

                // A null or empty result, whether from a timeout or a failed lookup, uses up a
                // retry. TryRetry clears done when a retry is left, so the next check fires only
                // on success or after the last attempt.
                if (done)
                {
                    if (string.IsNullOrEmpty(result))
                        TryRetry();
                }

                if (done)
                {
                    // The callback runs before Dispose clears it, and gets null once all attempts
                    // have failed.
                    param.callback(result);
                    param.Dispose();
                    param = null;
                    Destroy(gameObject);
                }
            }

            /// <summary>
            /// alternative is overwritten on each retry: retry 1 uses the extractor and retry 2
            /// forces the relay. A caller who asked for the relay gets it on the first attempt, the
            /// extractor on retry 1 and the relay again on retry 2.
            /// </summary>
            void TryRetry()
            {
                if (tryIndex < RETRY)
                {
                    ++tryIndex;
                    timeCount = 0;
                    done = false;
                    param.alternative = tryIndex > 1;
                    Request(param);
                }
            }
        }
    }
}
