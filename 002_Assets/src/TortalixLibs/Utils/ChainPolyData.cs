/*
 * Builds a ribbon mesh along a chain of points, with two vertices per point set apart sideways by
 * that point's width. SetVertexCount must run first: it sizes the point list and the mesh arrays
 * and builds the triangle and UV data. After that, SetPosition moves points and Calculate writes
 * the vertex positions, normals and colors into the mesh.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChainPolyData {

	Mesh		m_Mesh;

	int[]		m_Indices;
	Vector2[]	m_UVs;

	List<CustomLineVertex>	m_Points;
    bool isCalculated;

	public ChainPolyData()
	{
		m_Mesh = new Mesh();
		m_Points	= new List<CustomLineVertex>();
        PRIVATE_Calculate();
	}

    public void Print() {
        Debug.Log("positions = " + m_Points.Count);
        foreach (CustomLineVertex v in m_Points) {
            Debug.Log(v.position);
        }
    }

	public Mesh GetMesh()
	{
		return m_Mesh;
	}

    public void Calculate() {
        PRIVATE_Calculate();
        isCalculated = true;
    }

	private void PRIVATE_Calculate()
	{
		// These arrays come from the mesh, so their length is the one set by SetVertexCount.
		Vector3[] positions			= m_Mesh.vertices;
		Vector3[] normals			= m_Mesh.normals;
		Color[] color				= m_Mesh.colors;

		Vector3 prevXDir			= Vector3.zero;
		Vector3 prevDir				= Vector3.zero;

		for (int i = 0; i < m_Points.Count - 1; i++) {
			// The side direction is at right angles both to the segment and to the direction from
			// the point to the origin.
			Vector3 camDir = (Vector3.zero -  m_Points[i].position).normalized;

			Vector3 dir = m_Points[(i + 1)].position -  m_Points[i].position;

			Vector3 xDir = Vector3.Cross(dir, camDir).normalized;

			// Adding the previous and current side directions averages them at a joint. At the
			// first point the previous one is zero, so only the current one counts.
			Vector3 offset = (prevXDir + xDir).normalized * m_Points[i].width / 2;
			positions[i * 2 + 0] =  m_Points[i].position - offset;
			positions[i * 2 + 1] =  m_Points[i].position + offset;
			normals [i * 2] = normals[i * 2 + 1] = camDir;
			color	[i * 2] = color [i * 2 + 1] = m_Points[i].color;

			// The last point has no next segment, so it is placed using the last segment's side
			// direction.
			if (i == m_Points.Count -2) {
				positions[i * 2 + 2] = m_Points[i + 1].position - xDir * m_Points[(i + 1)].width / 2;
				positions[i * 2 + 3] = m_Points[i + 1].position + xDir * m_Points[(i + 1)].width / 2;
				normals [i * 2 + 2] = normals [i * 2 + 3] = camDir;
				color	[i * 2 + 2] = color [i * 2 + 3] = m_Points[i + 1].color;
			}


			prevDir = dir;
			prevXDir = xDir;
		}

		m_Mesh.vertices = positions;
		m_Mesh.normals = normals;
		m_Mesh.colors = color;

		m_Mesh.uv = m_UVs;


		m_Mesh.SetTriangles(m_Indices, 0);
		m_Mesh.RecalculateBounds();
	}

	public void SetVertexCount(int aCount)
	{
        // 32767 points give 65534 vertices, which stays within a 16-bit index range.
        aCount = Mathf.Clamp(aCount, 0, 32767);
		if (m_Points.Count > aCount)
			m_Points.RemoveRange(aCount, m_Points.Count - aCount);


		while (m_Points.Count < aCount)
		{

			m_Points.Add(new CustomLineVertex { color = Color.white, width = 0.5f});
		}

		m_Mesh.vertices = new Vector3[m_Points.Count * 2];
		m_Mesh.normals = new Vector3[m_Points.Count * 2];
		m_Mesh.colors = new Color[m_Points.Count * 2];
		m_Indices = new int[m_Points.Count * 2];

		// Each segment needs two triangles, or six indices: 3 points give 2 segments and 12
		// indices.
		m_Indices = new int[(m_Points.Count * 2 - 2) * 3];


		m_UVs = new Vector2[m_Points.Count * 2];
		for (int j = 0; j < (m_Points.Count); j++) {
			// U runs from 0 at the first point to 1 at the last; v is 0 on one side of the ribbon
			// and 1 on the other.
			m_UVs[j*2] = m_UVs[j*2 + 1] = new Vector2(j / ((float)m_Points.Count -1), 0.0f);
			m_UVs[(j*2 + 1)].y = 1.0f;

		}

		int n = 0;
		// Segment n uses triangles (2n, 2n+1, 2n+2) and (2n+1, 2n+3, 2n+2). Because j steps by 2,
		// j*3 equals 6n, the first index of that segment.
		for (int j = 0; j < m_Points.Count * 2 - 3; j += 2) {
			m_Indices[j*3] = n*2;
			m_Indices[j*3 + 1] = n*2 + 1;
			m_Indices[j*3 + 2] = n*2 + 2;
			m_Indices[j*3 + 3] = n*2 + 1;
			m_Indices[j*3 + 4] = n*2 + 3;
			m_Indices[j*3 + 5] = n*2 + 2;
			n++;
		}
	}

	public void SetPosition(int aIndex, Vector3 aPosition)
	{
		// An index outside the point list is ignored.
		if (aIndex < 0 || aIndex >= m_Points.Count)
			return;
		CustomLineVertex vert = m_Points[aIndex];
		vert.position = aPosition;
		// The entry is stored back so that the new position is kept in the list.
		m_Points[aIndex] = vert;
	}
}
