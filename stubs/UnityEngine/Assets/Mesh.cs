// Stand-in for Unity's Mesh and CombineInstance: holds geometry and combines it with real maths; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Color[] cols = new Color[0];
		Vector2[] uv0 = new Vector2[0];
		int[] tris = new int[0];

		static T[] Copy<T>(T[] a) => a != null ? (T[])a.Clone() : new T[0];

		public Vector3[] vertices { get => Copy(verts); set => verts = Copy(value); }
		public Vector3[] normals { get => Copy(norms); set => norms = Copy(value); }
		public Color[] colors { get => Copy(cols); set => cols = Copy(value); }
		public Vector2[] uv { get => Copy(uv0); set => uv0 = Copy(value); }
		public int[] triangles { get => Copy(tris); set => SetTriangles(value, 0); }
		public Bounds bounds { get; set; }

		public void SetTriangles(int[] triangles, int submesh)
		{
			int[] t = Copy(triangles);
			if (Array.Exists(t, i => i < 0 || i >= verts.Length))
				Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
			else
				tris = t;
		}
		public void RecalculateBounds()
		{
			Bounds b = new Bounds(verts.Length > 0 ? verts[0] : Vector3.zero, Vector3.zero);
			foreach (Vector3 v in verts) b.Encapsulate(v);
			bounds = b;
		}

		public void CombineMeshes(CombineInstance[] combine)
		{
			List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			List<Color> c = new List<Color>();
			List<Vector2> u = new List<Vector2>();
			List<int> t = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null) continue;
				foreach (int i in m.tris) t.Add(v.Count + i);
				foreach (Vector3 p in m.verts) v.Add(ci.transform.MultiplyPoint3x4(p));
				foreach (Vector3 p in m.norms) n.Add(ci.transform.MultiplyVector(p).normalized);
				c.AddRange(m.cols); u.AddRange(m.uv0);
			}
			verts = v.ToArray();
			norms = n.Count == v.Count ? n.ToArray() : new Vector3[0];
			cols = c.Count == v.Count ? c.ToArray() : new Color[0];
			uv0 = u.Count == v.Count ? u.ToArray() : new Vector2[0];
			tris = t.ToArray();
			RecalculateBounds();
		}
	}
}
