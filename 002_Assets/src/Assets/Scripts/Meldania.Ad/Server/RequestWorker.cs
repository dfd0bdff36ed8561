/*
 * Carries one ad request through AdServer. Execute either answers at once, for a cancelled request
 * or a local test ad, or sends the request URL through Transaction.Create with Complete as its
 * callback. Each path sets the request state, invokes the callback and then sets IsCalledBack,
 * which AdServer polls before disposing the worker.
 */
using System;
using Meldania.Ad;
using UnityEngine;

namespace Meldania.Ad.Server {
    class RequestWorker : IDisposable {

        public MeldaniaAdRequest request { get; private set; }

        Action<MeldaniaAdRequest, AdMetaSnapshot> callback;

        public bool IsCalledBack { get; private set; }

        DateTime createTimeStamp;

        DateTime executeTimeStamp;

        DateTime completeTimeStamp;

        public RequestWorker(MeldaniaAdRequest request, Action<MeldaniaAdRequest, AdMetaSnapshot> callback) {
            this.request = request;
            this.callback = callback;

            // This is taken when the worker is queued, so timeSpentToRequest includes the wait in
            // AdServer's queue. A worker queued at 0 ms and answered at 350 ms gives 350, even if
            // execution began at 200.
            createTimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Called by the AdServer.Update method
        /// </summary>
        public void Execute() {
            request.SetState(MeldaniaAdRequest.State.RequestStart);

            if (request.IsCancelled) {
                request.SetState(MeldaniaAdRequest.State.RequestFail);
                callback(request, null);
                IsCalledBack = true;
                return;
            }

            if (request.EnableLocalTestAd) {
                request.SetState(MeldaniaAdRequest.State.RequestSuccess);

                var testMeta = AdMetaSnapshot.CreateTest();
                testMeta.request = request;

                callback(request, testMeta);
                IsCalledBack = true;
                return;
            }

            executeTimeStamp = DateTime.Now;

            Transaction.Create(request.GenerateRequestURL(), Complete);

            isExecuted = true;
        }

        
        /// <summary>
        /// Called by the callback of Transaction.Create
        /// </summary>
        void Complete(WWW www) {
            // Cancellation is checked again because it may happen while the network call is in
            // flight; the response is then ignored.
            if (request.IsCancelled) {
                request.SetState(MeldaniaAdRequest.State.RequestFail);
                callback(request, null);
                IsCalledBack = true;
                return;
            }

            completeTimeStamp = DateTime.Now;

            bool success = www != null && www.isDone && string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text);
            AdMetaSnapshot meta = null;
            if (success) {
                meta = new AdMetaSnapshot();
                meta.request = request;
                meta.timeSpentToRequest = (int)(completeTimeStamp - createTimeStamp).TotalMilliseconds;
                
                meta.Parse(www.text);
                // A response that parses but lacks hasResult=1 still reaches the callback as a
                // non-null meta, with the request state set to RequestFail.
                if (meta.HasResult) {
                    request.SetState(MeldaniaAdRequest.State.RequestSuccess);

                } else {
                    request.SetState(MeldaniaAdRequest.State.RequestFail);
                }
                
            } else {
                request.SetState(MeldaniaAdRequest.State.RequestFail);

                string error = null;
                if (www != null) {
                    error = www.error;
                }
            }

            callback(request, meta);
            IsCalledBack = true;
        }

        /// <summary>
        /// Called by AdServer.Update
        /// </summary>
        public void Dispose() {
            // Makes sure the callback runs even for a worker disposed before finishing, passing a
            // null meta.
            if (!IsCalledBack) {
                callback(request, null);
                IsCalledBack = true;
            }

            isDisposed = true;
        }

        bool isExecuted;

        bool isDisposed;
    }
}
