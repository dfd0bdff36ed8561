/*
 * At start, replaces each configured scene object with the same-named prefab from an asset bundle
 * held by GlobalManager, looked up by the lowercase relative path. When the bundle or the prefab
 * is missing, the original object is activated instead.
 */
using System;
using System.Linq;
using UnityEngine;

public class ThapsterPatchManager : MonoBehaviour {
    /// <summary>
    /// This script attached to object that want to prefab replacement
    /// </summary>

    [Serializable]
    public class ItemSet {
        public string relativePath;
        public GameObject relateObject;
    }
    public ItemSet[] itemSets;

    AssetBundle bundle;

    void Start () {
        if (itemSets.Length > 0) {
            for (int i = 0; i < itemSets.Length; i++) {
                // Bundle assets are looked up by the object's name plus .prefab.
                string relatedObject = itemSets[i].relateObject.name + ".prefab";
                string relPath = itemSets[i].relativePath.ToLower ();
                if (GlobalManager.instance.assetBundle.TryGetValue (relPath, out bundle)) {
                    if (bundle.Contains (relatedObject)) {
                        // Remove the object
                        Destroy (itemSets[i].relateObject);
                        // The loaded prefab is instantiated without a parent, so it does not take
                        // the destroyed object's place in the hierarchy.
                        Instantiate (bundle.LoadAsset (relatedObject));
                    } else {
                        itemSets[i].relateObject.SetActive (true);
                    }
                } else {
                    itemSets[i].relateObject.SetActive (true);
                }
            }
        }
    }
}
