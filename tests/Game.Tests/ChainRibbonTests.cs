/*
 * Checks how a chain is turned into a drawable ribbon. Joints given as lane and beat pairs are
 * filled in with extra points along their lane. The resulting points are then handed one by one to
 * a ribbon that builds a mesh with two vertices per point.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Chain note ribbons.
	public class ChainRibbonTests : EngineTest
	{
		[Fact]
		public void ChainJointsAreSubsampledAlongALaneAndMadeARibbon()
		{
			ChainPolyOptimizer optimizer = new ChainPolyOptimizer();
			optimizer.Add(1, 0f);
			optimizer.Add(1, 2f);
			optimizer.Add(1, 4f);
			optimizer.Add(3, 4.5f);
			Vector3[] points = optimizer.Compute();
			// 2 degrees a beat: 8 degrees along lane 1 take 4 points between its ends; the half beat to lane 3 none
			Assert.Equal(7, points.Length);
			Assert.Equal(LaneMath.GetKeyPos(1, 0f, 0), points[0]);
			// Beats 0 to 4 on lane 1 are cut into five equal steps of 0.8 beat, so index 2 sits at
			// beat 1.6 and index 5 is the lane's last joint at beat 4.
			Assert.Equal(LaneMath.GetKeyPos(1, 1.6f, 0), points[2]);
			Assert.Equal(LaneMath.GetKeyPos(1, 4f, 0), points[5]);
			Assert.Equal(LaneMath.GetKeyPos(3, 4.5f, 0), points[6]);

			ChainPolyData ribbon = new ChainPolyData();
			// The vertex count must be set before any SetPosition call, and Calculate must run
			// after all positions are in, before GetMesh.
			ribbon.SetVertexCount(points.Length);
			for (int i = 0; i < points.Length; i++)
				ribbon.SetPosition(i, points[i]);
			ribbon.Calculate();
			Mesh mesh = ribbon.GetMesh();
			// Seven points give 14 vertices, a left and right one per point. The six gaps between
			// them make six quads of two triangles each, so 6 × 2 × 3 = 36 indices.
			Assert.Equal(14, mesh.vertices.Length);
			Assert.Equal(36, mesh.triangles.Length);
			Assert.Equal(14, mesh.uv.Length);
			for (int i = 0; i < points.Length; i++)
			{
				// Vertices come in pairs per point, left at the even index and right at the odd
				// one.
				Vector3 left = mesh.vertices[i * 2], right = mesh.vertices[i * 2 + 1];
				// Each pair is 0.5 apart and centred on its point, so the ribbon keeps a fixed
				// width along the path.
				Assert.Equal(0.5f, (right - left).magnitude, 3);
				Assert.Equal(0f, ((left + right) / 2 - points[i]).magnitude, 3);
			}
		}
	}
}
