using UnityEngine;
using System;
using System.Collections.Generic;

// The device's back key: it calls the handler of the lowest priority number (open dialogs register below 0, screens at 0).
// Among equal priorities the newest handler comes first unless it is registered with stackOnTop false.
public static class HardwareBack {
    class Handler {
        public Action callback;
        public int priority;
    }

    class Listener : MonoBehaviour {
        void Update() {
            if (Input.GetKeyDown(KeyCode.Escape) && handlers.Count > 0)
                handlers[0].callback();
        }
    }

    static readonly List<Handler> handlers = new List<Handler>();
    static Listener listener;

    public static void Register(Action callback, int priority = 0, bool stackOnTop = true) {
        if (listener == null) {
            GameObject go = new GameObject(typeof(HardwareBack).Name);
            UnityEngine.Object.DontDestroyOnLoad(go);
            listener = go.AddComponent<Listener>();
        }
        Unregister(callback);
        int index = handlers.FindIndex(h => stackOnTop ? h.priority >= priority : h.priority > priority);
        handlers.Insert(index < 0 ? handlers.Count : index, new Handler { callback = callback, priority = priority });
    }

    public static void Unregister(Action callback) {
        handlers.RemoveAll(h => h.callback == callback);
    }
}
