/*
 * Load either unpacks an ad file that is already cached, or downloads it from fileUrl, saves it at
 * meta.CachePath and then unpacks it. The caller's callback gets the meta with the filled
 * AdContent, or null content when the download failed.
 */
using System;
using UnityEngine;

namespace Meldania.Ad.IO {
    // Downloads an ad's content file into the cache (unless it is there) and unpacks it into an AdContent.
    public class AdLoader : MonoBehaviour {
        public void Load(AdMetaSnapshot meta, Action<AdMetaSnapshot, AdContent> callback) {
            // A null meta answers at once with both arguments null.
            if (meta == null) {
                callback(null, null);
                return;
            }
            AdContent content = new AdContent();
            if (meta.Available) {
                Unzipper.Unzip(meta, content, true, () => callback(meta, content));
                return;
            }
            IOInstruction instruction = new IOInstruction();
            instruction.absoluteUri = meta.fileUrl;
            instruction.callback = job => {
                if (!job.IsDoneSuccess) {
                    callback(meta, null);
                    return;
                }
                // The cache folder is created before saving, so the first download has a place to
                // go.
                ZendaToHelper.CreateDirectory(Config.CacheAssetsLocation);
                ZendaToHelper.Save(meta.CachePath, (job.Asset as WWW).bytes);
                Unzipper.Unzip(meta, content, true, () => callback(meta, content));
            };
            UnityIO.Load(instruction);
        }
    }
}
