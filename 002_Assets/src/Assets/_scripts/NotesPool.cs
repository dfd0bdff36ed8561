/*
 * Pools the GameObjects that draw keys, chains and set-note glows, all of them children of this
 * transform. Take hands out the first unused object in a pool and grows the pool by ten when none
 * is free; the returned index is the handle for the Update and Free calls. Each object is placed
 * once at its key's beat around the drum, and LateUpdate turns the whole drum, so notes never need
 * moving one by one. Chain meshes are built in advance and shared by root id, and
 * InitSetNoteMaterial must run before any set key is taken.
 */
using System.Collections.Generic;
using UnityEngine;

// The note objects of LineGameVis, pooled. Its GameObject is the stage's drum: keys and chains sit at their own
// beat around it, and it turns with the song so that they come to the hit line in time.
public class NotesPool : MonoBehaviour
{
	const float keyWidth = 0.9f;
	const float keyLength = 0.4f;
	const float setKeyScale = 1.4f;

	public List<RecycleKey> keyPoolParent = new List<RecycleKey>();
	public List<RecycleKey> chainPoolParent = new List<RecycleKey>();
	public List<RecycleKey> setKeyPoolParent = new List<RecycleKey>();

	Mesh keyMesh;
	Material setNoteMaterial;
	readonly Dictionary<int, Mesh> chainMeshes = new Dictionary<int, Mesh>();
	GameVisBase gameVis;

	void Awake()
	{
		gameVis = GetComponent<GameVisBase>();
		// A flat keyWidth by keyLength quad in the xz plane, centred on the origin, shared by
		// every key and set key.
		keyMesh = new Mesh
		{
			vertices = new[] { new Vector3(-keyWidth / 2, 0f, -keyLength / 2), new Vector3(keyWidth / 2, 0f, -keyLength / 2), new Vector3(-keyWidth / 2, 0f, keyLength / 2), new Vector3(keyWidth / 2, 0f, keyLength / 2) },
			uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) },
			triangles = new[] { 0, 2, 1, 2, 3, 1 }
		};
	}

	void LateUpdate()
	{
		// Turning back by the current beat's angle brings a key placed at angle beat *
		// DegreesPerBeat to angle 0, the hit line, exactly when the timer reaches its beat.
		transform.localRotation = Quaternion.Euler(-gameVis.timer.currentBeat * LaneMath.DegreesPerBeat, 0f, 0f);
	}

	void OnDestroy()
	{
		// Meshes built in code are not freed along with the GameObject, so they are destroyed
		// here.
		Destroy(keyMesh);
		foreach (Mesh m in chainMeshes.Values)
		{
			Destroy(m);
		}
	}

	public void InitSetNoteMaterial(Shader shader, Texture2D texture)
	{
		setNoteMaterial = new Material(shader);
		setNoteMaterial.mainTexture = texture;
	}

	public void SetKeyMaterialV1()
	{
		setNoteMaterial.mainTextureScale = new Vector2(1f, 1f);
		setNoteMaterial.mainTextureOffset = Vector2.zero;
	}

	public void SetKeyMaterialV2()
	{
		// Uses the right half of the texture; V1 uses the whole texture.
		setNoteMaterial.mainTextureScale = new Vector2(0.5f, 1f);
		setNoteMaterial.mainTextureOffset = new Vector2(0.5f, 0f);
	}

	static void Allocate(List<RecycleKey> pool, int count, string name, Transform parent)
	{
		for (int i = 0; i < count; i++)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			go.SetActive(false);
			RecycleKey key = new RecycleKey { gameObject = go, filter = go.AddComponent<MeshFilter>() };
			key.renderer = go.AddComponent<MeshRenderer>();
			pool.Add(key);
		}
	}

	public void AllocateNewKey(int count)
	{
		Allocate(keyPoolParent, count, "key", transform);
	}

	public void AllocateNewChain(int count)
	{
		Allocate(chainPoolParent, count, "chain", transform);
	}

	public void AllocateNewSetKey(int count)
	{
		Allocate(setKeyPoolParent, count, "setkey", transform);
	}

	static RecycleKey Take(List<RecycleKey> pool, out int index, System.Action<int> allocate)
	{
		index = pool.FindIndex(k => !k.used);
		if (index < 0)
		{
			// The index is taken before the pool grows, so it points at the first of the ten new
			// objects that the allocate delegate appends to this same list.
			index = pool.Count;
			allocate(10);
		}
		RecycleKey key = pool[index];
		key.used = true;
		key.renderer.enabled = true;
		key.gameObject.SetActive(true);
		return key;
	}

	static void Free(List<RecycleKey> pool, int index)
	{
		pool[index].used = false;
		pool[index].gameObject.SetActive(false);
	}

	public RecycleKey GetRecycleKey(int keyId, out int index)
	{
		RecycleKey key = Take(keyPoolParent, out index, AllocateNewKey);
		key.filter.sharedMesh = keyMesh;
		UpdateKeyTransform(index, keyId);
		return key;
	}

	public RecycleKey GetRecycleSetKey(int keyId, out int index)
	{
		RecycleKey key = Take(setKeyPoolParent, out index, AllocateNewSetKey);
		key.filter.sharedMesh = keyMesh;
		key.renderer.sharedMaterial = setNoteMaterial;
		UpdateSetKeyTransform(index, keyId);
		return key;
	}

	public RecycleKey GetRecycleChain(int keyId, out int index)
	{
		RecycleKey key = Take(chainPoolParent, out index, AllocateNewChain);
		UpdateChainMesh(index, keyId);
		return key;
	}

	public void FreeRecycleKey(int index)
	{
		Free(keyPoolParent, index);
	}

	public void FreeRecycleSetKey(int index)
	{
		Free(setKeyPoolParent, index);
	}

	public void FreeRecycleChain(int index)
	{
		Free(chainPoolParent, index);
	}

	public RecycleKey GetKey(int index)
	{
		return keyPoolParent[index];
	}

	// A point of the drum at a beat, seen from the drum's axis.
	static Vector3 DrumPos(float lane, float beat)
	{
		// Adding the radius back undoes the shift in GetKeyPosByAngle that puts the hit line at
		// the origin.
		return LaneMath.GetKeyPos(lane, beat, 0f) + new Vector3(0f, TheGame.Lane_Radius, 0f);
	}

	static void Place(Transform t, int keyId, float scale)
	{
		SequenceKeyMeta key = SequenceData.keyMetas[keyId];
		t.localPosition = DrumPos(key.value1, key.beat);
		// Tilting the note by its own angle keeps it lying flat on the drum's surface.
		t.localRotation = Quaternion.Euler(key.beat * LaneMath.DegreesPerBeat, 0f, 0f);
		t.localScale = Vector3.one * scale;
	}

	public void UpdateKeyTransform(int index, int keyId)
	{
		Place(keyPoolParent[index].gameObject.transform, keyId, 1f);
	}

	public void UpdateSetKeyTransform(int index, int keyId)
	{
		Place(setKeyPoolParent[index].gameObject.transform, keyId, setKeyScale);
	}

	public void UpdateChainMesh(int index, int rootId)
	{
		// PrecomputeChainPolys must already have built this root's mesh, because the dictionary
		// indexer throws otherwise; the mesh is shared, not copied.
		chainPoolParent[index].filter.sharedMesh = chainMeshes[rootId];
	}

	// The ribbons of all chains at the current speed, through their keys on the drum.
	public void PrecomputeChainPolys()
	{
		foreach (Mesh m in chainMeshes.Values)
		{
			Destroy(m);
		}
		chainMeshes.Clear();
		SequenceKeyMeta[] keys = SequenceData.keyMetas;
		for (int i = 0; i < keys.Length; i++)
		{
			if (!keys[i].IsRoot)
			{
				continue;
			}
			ChainPolyOptimizer optimizer = new ChainPolyOptimizer();
			// Walks the chain from its root through the childId links until -1, feeding in each
			// key's lane and beat.
			for (int k = i; k != -1; k = keys[k].childId)
			{
				optimizer.Add((int)keys[k].value1, keys[k].beat);
			}
			// When the optimizer yields nothing, the ribbon falls back to a single point at the
			// root.
			Vector3[] points = optimizer.Compute() ?? new[] { LaneMath.GetKeyPos(keys[i].value1, keys[i].beat, 0f) };
			optimizer.Dispose();
			ChainPolyData poly = new ChainPolyData();
			poly.SetVertexCount(points.Length);
			for (int p = 0; p < points.Length; p++)
			{
				// Shifted up by the radius, as in DrumPos, so the ribbon lines up with the keys
				// placed on the turning drum.
				poly.SetPosition(p, points[p] + new Vector3(0f, TheGame.Lane_Radius, 0f));
			}
			poly.Calculate();
			chainMeshes[i] = poly.GetMesh();
		}
	}
}
