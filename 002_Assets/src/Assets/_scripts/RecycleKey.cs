using UnityEngine;

// One pooled note object (a key, a chain or a set-note glow) and its renderer.
public class RecycleKey
{
	public GameObject gameObject;
	public Renderer renderer;
	internal MeshFilter filter;
	internal bool used;
}
