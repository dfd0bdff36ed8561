namespace Meldania.Ad {
    // Where the old ad system keeps its files and reports, and when it fetches ahead.
    public static class Config {
        public static string CacheAssetsLocation {
            get { return MeldaniaCache.GetFullCachePath("MeldaniaAd/"); }
        }

        public static string ServerEndPointEvent {
            get { return ServerSettings.ResolvedServerEndPoint[0] + "/" + ServerScripts.Core_AdReport; }
        }

        // Seconds without ad requests after which PreFetcher fetches one ahead.
        public const float IdleTimeToAutoFetch = 30f;
    }
}
