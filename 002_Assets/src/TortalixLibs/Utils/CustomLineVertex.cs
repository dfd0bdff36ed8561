using UnityEngine;

// A point of a ChainPolyData ribbon.
public struct CustomLineVertex {
    public Vector3 position;
    public Color color;
    public float width;
}
