/*
 * Fetches ads in the background while the game is idle. Once Freeze is false and AdServer has no
 * queued or active requests for longer than Config.IdleTimeToAutoFetch (summed from deltaTime), it
 * queues a download-only request, hands the result to AdLoader, and restarts the count.
 */
using Meldania.Ad;
using Meldania.Ad.Server;
using Meldania.Ad.IO;
using UnityEngine;

namespace Meldania.Ad {
    class PreFetcher : MonoBehaviour {

        AdServer server;

        AdLoader loader;

        float idleTime;

        void Start() {
            server = GameObject.FindObjectOfType<AdServer>();
            loader = GameObject.FindObjectOfType<AdLoader>();

            // Starts frozen, so nothing is fetched until other code sets Freeze to false.
            Freeze = true;
        }

        public bool Freeze { get; set; }

        void Request() {
            var request = new MeldaniaAdRequest();
            request.DownloadOnly = true;
            server.Request(request, (r, m) => {

                loader.Load(m, (m2, c) => {

                });
                
            });
        }

        void Update() {
            if (!Freeze && server.RequestCount == 0) {
                idleTime += UnityEngine.Time.deltaTime;
            } else {
                idleTime = 0;
            }

            if (idleTime > Config.IdleTimeToAutoFetch) {
                Request();

                idleTime = 0;
            }
        }
    }
}
