/*
 * Holds the metadata of one ad returned by the server. Parse deserializes a JSON string with
 * MiniJSON and fills each field through ParseIntResult and ParseStringResult, which fall back to 0
 * or null when a key is missing or has the wrong type. The parsed fileName then places the
 * downloaded archive (CachePath) and its extracted contents (ExtractFolder) under
 * Config.CacheAssetsLocation, and Available reports whether the archive is already on disk.
 * SendEvent reports an event for the parsed adRequestId.
 */
using System.IO;
using Meldania.Ad;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Meldania.Ad {
    public class AdMetaSnapshot  {

        public MeldaniaAdRequest request;

        public int timeSpentToRequest;

        /// <summary>
        /// Kept as the raw integer; a missing key parses to 0, so HasResult is true only when the
        /// server sends exactly 1.
        /// </summary>
        int hasResult;

        public string adRequestId;

        public string creativeId;

        public string contentVersion;

        public AdContentFileType fileType;

        public string fileName;

        public string fileUrl;

        public int fileSize;

        public string preferredDisplayerName;

        public int skipButtonDelay;

        public int autoDismissDelay;
            
        public LandingType landingType;

        public string landingURI;
       
        Dictionary<string, object> json;

        #region API

        public bool HasResult { get { return hasResult == 1; } }

        #endregion

        public void Parse(string jsonString) {

            // A string that is not a JSON object leaves json null, and every parse helper below
            // then returns its default.
            json = MiniJSON.Deserialize(jsonString) as Dictionary<string, object>;

            hasResult = ParseIntResult("hasResult");
            
            adRequestId = ParseStringResult("adRequestId");

            creativeId = ParseStringResult("creativeId");

            contentVersion = ParseStringResult("contentVersion");

            fileType = ZendaToHelper.EnumParse<AdContentFileType>(ParseStringResult("fileType"), AdContentFileType.None);

            fileUrl = ParseStringResult("fileUrl");

            fileName = ParseStringResult("fileName");
            // A name that is rooted, holds a directory part or invalid characters, or is "." or
            // "..", is dropped, so CachePath and ExtractFolder stay inside the cache folder.
            if (!IsPlainFileName(fileName)) {
                fileName = null;
            }

            fileSize = ParseIntResult("fileSize");

            preferredDisplayerName = ParseStringResult("preferredDisplayerName");

            skipButtonDelay = ParseIntResult("skipButtonDelay");

            autoDismissDelay = ParseIntResult("autoDismissDelay");

            landingType = ZendaToHelper.EnumParse<LandingType>(ParseStringResult("landingType"), LandingType.None); ;
            landingURI = ParseStringResult("landingURI");
 
        }

        public static AdMetaSnapshot CreateTest() {
            return new AdMetaSnapshot() {
                fileType = AdContentFileType.SevenZip,
                creativeId = "YYY",
                contentVersion = "141210123015",
                fileUrl = "http://www.adfiles.example/files/sb/ad/YYY_141210123015_q=high.7z",
                fileName = "YYY_141210123015_q=high.7z",
                fileSize = 3717464,
            };
        }

        /// <summary>
        /// With no fileName the path is the cache folder itself, and File.Exists in Available
        /// returns false for a directory.
        /// </summary>
        public string CachePath { get { return Path.Combine(Config.CacheAssetsLocation, string.IsNullOrEmpty(fileName) ? string.Empty : fileName); } }

        public string ExtractFolder { get { return Path.Combine(Config.CacheAssetsLocation, Path.GetFileNameWithoutExtension(fileName)); } }

        public bool Available { 
            get { 
                var local = CachePath;
                return File.Exists(local);
            }
        }

        public override string ToString() {
            return string.IsNullOrEmpty(fileName) ? "(empty)" : fileName;
        }

        /// <summary>
        /// Accepts only a bare name. "YYY_141210123015_q=high.7z" passes, while "../x.7z" fails
        /// because GetFileName returns "x.7z", which differs from the input. The stem check also
        /// rejects "...", whose stem is "..".
        /// </summary>
        static bool IsPlainFileName(string name) {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return false;
            if (Path.IsPathRooted(name) || Path.GetFileName(name) != name) return false;
            var stem = Path.GetFileNameWithoutExtension(name);
            return name != "." && name != ".." && stem != "." && stem != "..";
        }



        /// <summary>
        /// Only values boxed as long are read; any other type, such as a string, yields
        /// valueIfNull, and a long outside int range wraps in the default unchecked context.
        /// </summary>
        public int ParseIntResult(string name, int valueIfNull = 0) {
            if (json == null) return valueIfNull;
            if (json.ContainsKey(name) && json[name] is long) {
                return (int)(long)json[name];
            }

            return valueIfNull;
        }

        /// <summary>
        /// Empty strings come back as null, so callers only need to test for null.
        /// </summary>
        public string ParseStringResult(string name) {
            if (json == null) return null;
            if (json.ContainsKey(name) && json[name] is string) {
                if (string.IsNullOrEmpty(json[name] as string)) {
                    return null;
                }

                return json[name] as string;
            }

            return null;
        }

        internal void SendEvent(AdEventType eventKey, string eventValue = null) {
            var url = Config.ServerEndPointEvent;

            url += "?adRequestId=" + adRequestId;

            var tracking = ZendaToHelper.IsAdTrackingEnabled;
            if (tracking) {
                url += "&tracking=1";
            } else {
                url += "&tracking=0";
            }

            url += "&eventKey=" + eventKey.ToString();

            if (!string.IsNullOrEmpty(eventValue)) {
                url += "&eventValue=" + eventValue;
            }

            // A hash of a fresh Guid makes each event URL differ from the ones before it.
            url += "&x=" + Guid.NewGuid().ToString().GetHashCode();

            Transaction.Create(url);
        }
    }
}
