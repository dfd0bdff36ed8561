using System.Collections.Generic;
using UnityEngine;

namespace Meldania.Ad {
    // The unpacked files of an ad: its pictures, its sound and its config.txt settings.
    public class AdContent {
        public Texture2D[] textures;
        public AudioClip audio;
        public Dictionary<string, string> config = new Dictionary<string, string>();
    }
}
