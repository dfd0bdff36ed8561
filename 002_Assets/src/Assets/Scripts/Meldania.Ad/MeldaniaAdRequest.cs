using System;

namespace Meldania.Ad {
    // One request for an ad of the old ad server (core/adrq), as the AdServer queue runs it.
    public class MeldaniaAdRequest {

        public enum State {
            None,
            RequestStart,
            RequestSuccess,
            RequestFail
        }

        // Only fetch the ad's files to have them ready, not to show it.
        public bool DownloadOnly;

        public bool EnableLocalTestAd;

        public bool IsCancelled { get; set; }

        public State state { get; private set; }

        public void SetState(State state) {
            this.state = state;
        }

        public string GenerateRequestURL() {
            return ServerSettings.ResolvedServerEndPoint[0] + "/" + ServerScripts.Core_AdRequest +
                "?aid=" + AccountPortal.CurrentAccountID +
                "&downloadOnly=" + (DownloadOnly ? 1 : 0) +
                "&x=" + Guid.NewGuid().ToString().GetHashCode();
        }
    }
}
