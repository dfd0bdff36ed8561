using System;
using System.IO;
using System.Linq;
using ReadWriteCsv;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// Small utilities: CSV files, chain note ribbons, toggle groups and the tail spawner.
	public class UtilitiesTests : EngineTest
	{
		[Fact]
		public void CsvRowsWrittenAreReadBackOneLineEach()
		{
			MemoryStream file = new MemoryStream();
			using (CsvFileWriter writer = new CsvFileWriter(file))
			{
				writer.WriteRow(new CsvRow { "ok", "Fine" });
				writer.WriteRow(new CsvRow { "connectionError", "No line.\nTry again." });
			}
			CsvFileReader reader = new CsvFileReader(new MemoryStream(file.ToArray()));
			CsvRow row = new CsvRow();
			Assert.True(reader.ReadRow(row));
			Assert.Equal(new[] { "ok", "Fine" }, row);
			Assert.True(reader.ReadRow(row));
			Assert.Equal(new[] { "connectionError", "No line.\\nTry again." }, row);
			Assert.False(reader.ReadRow(row));
		}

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
			Assert.Equal(LaneMath.GetKeyPos(1, 1.6f, 0), points[2]);
			Assert.Equal(LaneMath.GetKeyPos(1, 4f, 0), points[5]);
			Assert.Equal(LaneMath.GetKeyPos(3, 4.5f, 0), points[6]);

			ChainPolyData ribbon = new ChainPolyData();
			ribbon.SetVertexCount(points.Length);
			for (int i = 0; i < points.Length; i++)
				ribbon.SetPosition(i, points[i]);
			ribbon.Calculate();
			Mesh mesh = ribbon.GetMesh();
			Assert.Equal(14, mesh.vertices.Length);
			Assert.Equal(36, mesh.triangles.Length);
			Assert.Equal(14, mesh.uv.Length);
			for (int i = 0; i < points.Length; i++)
			{
				Vector3 left = mesh.vertices[i * 2], right = mesh.vertices[i * 2 + 1];
				Assert.Equal(0.5f, (right - left).magnitude, 3);
				Assert.Equal(0f, ((left + right) / 2 - points[i]).magnitude, 3);
			}
		}

		[Fact]
		public void ToggleGroupKeepsOneOnAndSelectsById()
		{
			NGUIToggleGroup group = new GameObject("group").AddComponent<NGUIToggleGroup>();
			NGUIToggle[] toggles = new[] { "a", "b", "c" }.Select(id =>
			{
				NGUIToggle toggle = new GameObject(id).AddComponent<NGUIToggle>();
				toggle.id = id;
				toggle.toggleGroup = group;
				return toggle;
			}).ToArray();
			Func<string> on = () => string.Concat(toggles.Where(t => t.isOn).Select(t => t.id));
			// asked for before the toggles have started (as the guardian theme grid does): selected once they have
			group.SelectItem("b");
			Player.Run(2);
			Assert.Equal("b", on());

			toggles[0].OnSelectToggle();
			Assert.Equal("a", on());
			group.SelectItem("c");
			Assert.Equal("c", on());
			Assert.Equal("c", group.GetSelectingToggleId());
		}

		[Fact]
		public void TailSpawnerSpawnsAroundItselfAndDestroysEachAfterItsLifetime()
		{
			Transform tail = new GameObject("tail").transform;
			tailspawner spawner = new GameObject("spawner").AddComponent<tailspawner>();
			spawner.ObjectSpawn = tail;
			spawner.transform.position = new Vector3(100, 50, 7);

			Player.Run(60);
			GameObject[] first = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "tail(Clone)").Select(t => t.gameObject).ToArray();
			Assert.InRange(first.Length, 4, 5);
			foreach (GameObject clone in first)
			{
				Vector3 offset = clone.transform.position - spawner.transform.position;
				Assert.InRange(offset.x, -20f, 20f);
				Assert.InRange(offset.y, -20f, 20f);
				Assert.Equal(0f, offset.z);
			}

			Player.Run(180);
			Assert.All(first, clone => Assert.True(clone == null));
			Assert.InRange(UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == "tail(Clone)"), 14, 15);
		}
	}
}
