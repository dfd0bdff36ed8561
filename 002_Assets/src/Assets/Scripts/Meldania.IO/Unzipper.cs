/*
 * Extracts a cached 7z ad archive into its extract folder on a background thread and, when asked,
 * loads the extracted jpg textures, the first mp3 and config.txt into an AdContent. Each call to
 * Unzip adds a fresh Unzipper component to the Engine's GameObject. The worker thread only sets
 * decompressDone; Update notices it on the main thread and goes on to loading or Done. Done
 * invokes the caller's callback, clears the references and destroys the component, so each
 * instance serves one archive.
 */
using Meldania.Ad;
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using UnityEngine;

namespace Meldania.Ad.IO {
    class Unzipper : MonoBehaviour {
        static Engine engine;
        AdMetaSnapshot admeta;
        AdContent destination;
        Action callback;
        bool loadExtractedFilesAfterUnzip;
        bool decompressDone;
        bool onDecompressDoneCalled;
        bool loadExtractedFilesCalled;

        /// <summary>
        /// An empty marker file written after a successful extraction; its presence lets StartUnzip
        /// skip extraction on a later run.
        /// </summary>
        string SuccessFileMarkPath { get { return Path.Combine(admeta.ExtractFolder, "unzipsuccess"); } }

        public static void Unzip(AdMetaSnapshot admeta, AdContent destination, bool loadExtractedFilesAfterUnzip, Action callback) {
            if (engine == null) {
                engine = GameObject.FindObjectOfType<Engine>();
            }

            var s = engine.gameObject.AddComponent<Unzipper>();
            s.StartUnzip(admeta, destination, loadExtractedFilesAfterUnzip, callback);
        }

        void Done() {
            callback();

            callback = null;
            admeta = null;
            destination = null;
            Destroy(this);
        }

        void Decompress() {
            try {
            Thread.Sleep(100);

            var destinationPath = admeta.ExtractFolder;
            ZendaToHelper.CreateDirectory(destinationPath);
            SharpCompress.Archives.ArchiveFactory.WriteToDirectory(admeta.CachePath, destinationPath);

            Thread.Sleep(100);

            // We make a file as a predefined mark
            // so that next time reboot it will not
            // re-extract the same file
            // 
            ZendaToHelper.Save(SuccessFileMarkPath, new byte[] { });

            Thread.Sleep(100);
            } catch (Exception e) {
                // On failure no marker is written and loading is turned off, but decompressDone is
                // still set, so Done and the callback still run.
                Debug.LogException(e);
                loadExtractedFilesAfterUnzip = false;
            }

            decompressDone = true;
        }

        void OnDecompressDone() {
	        this.onDecompressDoneCalled = true;

            if (!loadExtractedFilesCalled && loadExtractedFilesAfterUnzip) {
                LoadExtractedFiles();
            } else {
                Done();
            }
        }

        void Update() {
            // Polled here so the follow-up, which touches Unity objects, runs on the main thread
            // rather than the extraction thread; onDecompressDoneCalled limits it to one call.
            if (this.decompressDone && !this.onDecompressDoneCalled) {
                OnDecompressDone();
            }
        }

        void LoadExtractedFiles() {
            loadExtractedFilesCalled = true;
            var path = admeta.ExtractFolder;

            var extractedTextures = ZendaToHelper.GetFiles(path, "*.jpg");
            destination.textures = new Texture2D[extractedTextures.Length];

            var extractedMp3 = ZendaToHelper.GetFiles(path, "*.mp3");

            var extractedConfigFile = ZendaToHelper.GetFiles(path, "config.txt");


            // Each kind with no files counts as already loaded. Done runs when the last pending
            // load sets its flag, so with no files at all it runs right here.
            bool texturesLoadDone = extractedTextures.Length == 0;
            bool audioLoadDone = extractedMp3.Length == 0;
            bool configLoadDone = extractedConfigFile.Length == 0;

            if (texturesLoadDone && audioLoadDone && configLoadDone) {
                Done();
            }

            int i = 0;
            int resultCount = 0;
            foreach (var file in extractedTextures) {
                // Copied per iteration so each callback writes its own slot rather than the final
                // value of i.
                var ix = i;
                Transaction.Create(ZendaToHelper.CreateFileUrl(file), w => {
                    destination.textures[ix] = w.textureNonReadable;

                    resultCount++;
                    if (resultCount == extractedTextures.Length) {
                        texturesLoadDone = true;
                    }

                    if (texturesLoadDone && audioLoadDone && configLoadDone) {
                        Done();
                    }
                });

                i++;
            }

            if (extractedMp3.Length > 0) {
                Transaction.Create(ZendaToHelper.CreateFileUrl(extractedMp3[0]), w => {
                    destination.audio = w.GetAudioClip(false);
                    audioLoadDone = true;

                    if (texturesLoadDone && audioLoadDone && configLoadDone) {
                        Done();
                    }
                });
            }


            // config.txt
            if (extractedConfigFile.Length > 0) {
			    Transaction.Create(ZendaToHelper.CreateFileUrl(extractedConfigFile[0]), w => {
				    var configText = w.text;

				    if (!string.IsNullOrEmpty(configText)) {
					    // Splitting on each newline character turns a CRLF into an empty entry
					    // between lines, which the two-part check below skips. A line
					    // "title=Hello" becomes the pair title/Hello, while "a=b=c" splits into
					    // three parts and is ignored. For a repeated key the first value is kept.
					    string[] lines = configText.Split(Environment.NewLine.ToCharArray());
					    foreach(string line in lines) {
						    string[] pair = line.Split(new char[] { '=' });
						    if (pair.Length == 2) {
							    if (destination.config == null) {
								    destination.config = new System.Collections.Generic.Dictionary<string, string>();
							    }

							    if (!destination.config.ContainsKey(pair[0])) {
								    destination.config.Add(pair[0], pair[1]);
							    }
						    }
					    }
				    }
    
				    configLoadDone = true;

				    if (texturesLoadDone && audioLoadDone && configLoadDone) {
					    Done();
				    }
			    });
		    }
        }

        void StartUnzip(AdMetaSnapshot admeta, AdContent destination, bool loadExtractedFilesAfterUnzip, Action callback) {
            this.admeta = admeta;
            this.destination = destination;
            this.callback = callback;
            this.loadExtractedFilesAfterUnzip = loadExtractedFilesAfterUnzip;

            bool available = admeta.Available;
            string cachePath = admeta.CachePath;
            // Extraction goes ahead only for a 7z file already in the cache whose size on disk
            // equals fileSize from the metadata, such as 3717464 bytes for the test ad. Anything
            // else finishes at once without touching destination.
            if (admeta.fileType == AdContentFileType.SevenZip && File.Exists(cachePath) && ZendaToHelper.GetFileSize(cachePath) == admeta.fileSize) {
                if (File.Exists(SuccessFileMarkPath)) {
                    // There is no need to extract the 7Zip
                    // If mark file (SuccessFileMarkPath) exists
                    // 
                    // Hence, we call the on done directly
                    OnDecompressDone();

                } else {
                    // Yes we haven't extracted the bundle (it runs for the first time)
                    // Hence, we generate a thread to extrac the bundle

                    var t = new Thread(Decompress);
                    t.Start();
                }
            } else {
                Done();
            }
        }

    }
}
