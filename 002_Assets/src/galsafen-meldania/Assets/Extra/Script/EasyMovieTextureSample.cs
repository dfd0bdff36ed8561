/*
 * Draws one immediate-mode GUI Load button that hides itself once it is pressed and has the
 * assigned media player load a fixed remote video.
 */
using UnityEngine;

public class EasyMovieTextureSample : MonoBehaviour {
    public MediaPlayerCtrl mediaPlayer;
    private bool load;
    void Load() {
        LoadStreaming();
    }

    void LoadStreaming() {
        mediaPlayer.Load("http://www.sample-videos.com/video/mp4/240/big_buck_bunny_240p_5mb.mp4");
    }

    void OnGUI() {
        if (!load) {
            if (GUILayout.Button("Load", GUILayout.Width(500), GUILayout.Height(200))) {
                load = true;
                Load();
            }
        }
    }
}
