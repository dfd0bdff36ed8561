/*
 * Holds a set of flag textures assigned in the Unity inspector.
 */
using UnityEngine;

public class FlagTexturePrefab : MonoBehaviour {

    public Texture[] flagTexture;
}
