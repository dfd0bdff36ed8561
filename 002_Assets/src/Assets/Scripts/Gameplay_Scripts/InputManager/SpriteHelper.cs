/*
 * Builds a four-vertex mesh whose UVs span the whole texture, with corners from 0 to 1 or, when
 * centered, from -0.5 to 0.5, and adds a MeshFilter and MeshRenderer that use it.
 */
using UnityEngine;

// Makes a GameObject a textured quad of one unit.
public static class SpriteHelper
{
    public static void CreateSprite(GameObject obj, Material material, bool centered)
    {
        float x0 = centered ? -0.5f : 0f;
        float y0 = centered ? -0.5f : 0f;
        // Both triangles wind clockwise as seen looking along +z, which Unity draws as the front
        // face.
        Mesh mesh = new Mesh
        {
            vertices = new[] { new Vector3(x0, y0, 0f), new Vector3(x0 + 1f, y0, 0f), new Vector3(x0, y0 + 1f, 0f), new Vector3(x0 + 1f, y0 + 1f, 0f) },
            uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) },
            triangles = new[] { 0, 2, 1, 2, 3, 1 }
        };
        obj.AddComponent<MeshFilter>().sharedMesh = mesh;
        obj.AddComponent<MeshRenderer>().sharedMaterial = material;
    }
}
