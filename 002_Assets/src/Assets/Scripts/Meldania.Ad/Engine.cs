using UnityEngine;

namespace Meldania.Ad {
    // The object the old ad system runs on: its request queue, loader and pre-fetcher (and the unzippers).
    public class Engine : MonoBehaviour {
        void Awake() {
            gameObject.AddComponent<Server.AdServer>();
            gameObject.AddComponent<IO.AdLoader>();
            gameObject.AddComponent<PreFetcher>();
        }
    }
}
