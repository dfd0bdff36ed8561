using System;
using Meldania.Ad;
using System.Collections.Generic;
using UnityEngine;

namespace Meldania.Ad {
    namespace Server {
        /// <summary>
        /// Runs ad requests one at a time, in the order Request was called.
        /// </summary>
        public class AdServer : MonoBehaviour {

            public int requestQueueCount;

            public int activeRequestWorkerCount;

            /// <summary>
            /// The request queue is populated when networking canvas calls the Server.Request
            /// </summary>
            Queue<RequestWorker> requestQueue = new Queue<RequestWorker>();
            
            /// <summary>
            /// As according to the network canvas calls the Server.Request, 
            /// we dequeue the request queue. One at a time and each dequeued item
            /// will be stored in the activeRequestWorker list.
            /// 
            /// Called it active because it is being processed.
            /// When complete it will be marked with IsCalledBack = true
            /// </summary>
            List<RequestWorker> activeRequestWorker = new List<RequestWorker>();

            /// <summary>
            /// Remove queue stores all the active request worker that 
            /// is marked with IsCalledBack == true
            /// 
            /// This will be dequeued and dispose away
            /// 
            /// Disposing is as simple as remove it from the activeRequestWorker list.
            /// 
            /// Disposing will help the garbage collector to know this is a safe object to be collected.
            /// </summary>
            Queue<RequestWorker> removeQueue = new Queue<RequestWorker>();

            /// <summary>
            /// Counts waiting and running requests together; PreFetcher treats zero as idle.
            /// </summary>
            public int RequestCount { get { return requestQueue.Count + activeRequestWorker.Count; } }

            #region API

            public void Request(MeldaniaAdRequest request, Action<MeldaniaAdRequest, AdMetaSnapshot> callback) {
                var w = new RequestWorker(request, callback);
                
                // Nothing is sent here. The worker starts in a later Update.
                requestQueue.Enqueue(w);
            }

            #endregion

            void Update() {
                // Mirrors the counts into public fields so they can be inspected.
                requestQueueCount = requestQueue.Count;
                activeRequestWorkerCount = activeRequestWorker.Count;

                // Migrating from requestQueue to activeRequestWorker
                // We remove (dequeue) one request per time and execute it.
                if (requestQueue.Count > 0 && activeRequestWorker.Count == 0) {
                    var worker = requestQueue.Dequeue();
                    worker.Execute();

                    activeRequestWorker.Add(worker);
                }

                // Preparing the removeQueue to dispose the object
                foreach (var worker in activeRequestWorker) {
                    if (worker.IsCalledBack) {
                        removeQueue.Enqueue(worker);
                    }
                }

                // Removing from activeRequestWorker
                while (removeQueue.Count > 0) {
                    var worker = removeQueue.Dequeue();

                    activeRequestWorker.Remove(worker);

                    // Only workers with IsCalledBack set reach here, so Dispose never invokes the
                    // callback a second time.
                    worker.Dispose();
                }
            }
        }
    }
}
