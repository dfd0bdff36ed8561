/*
 * SetNumber writes the number as decimal text padded with zeros, grows the pool of digit children
 * to that length and gives each child the shared mesh of its digit. The digits are placed
 * digitScale.x apart from left to right, and children left over from a longer number are turned
 * off. Each digit's mesh is built once and cached. isHidden keeps digits inactive across SetNumber
 * calls until Show, which turns back on only the digits in use.
 */
using System.Collections.Generic;
using UnityEngine;

// Draws a number with quads cut from a digits atlas (0 to 9 left to right), one child per digit.
public class NumberDrawer : MonoBehaviour {
	public Material material;
	public Vector2 digitScale = Vector2.one;

	[System.NonSerialized]
	public bool isHidden;
	[System.NonSerialized]
	public int currentDigits;

	readonly List<MeshFilter> digits = new List<MeshFilter>();
	readonly Mesh[] digitMeshes = new Mesh[10];

	public void SetNumber(int number) {
		SetNumber(number, 1);
	}

	// Shows the number with at least minDigits digits (leading zeros) and returns how many it shows.
	public int SetNumber(int number, int minDigits) {
		// For example, 7 with minDigits 3 gives "007" and -5 gives "0". PadLeft never shortens, so
		// 12345 with minDigits 3 shows all five digits.
		string text = Mathf.Max(number, 0).ToString().PadLeft(minDigits, '0');
		while (digits.Count < text.Length) {
			GameObject go = new GameObject("digit");
			go.transform.parent = transform;
			go.AddComponent<MeshRenderer>().sharedMaterial = material;
			digits.Add(go.AddComponent<MeshFilter>());
		}
		for (int i = 0; i < digits.Count; i++) {
			bool shown = i < text.Length;
			digits[i].gameObject.SetActive(shown && !isHidden);
			if (shown) {
				// text[i] - '0' turns the character into a value from 0 to 9, which is the index
				// into digitMeshes.
				digits[i].sharedMesh = GetDigitMesh(text[i] - '0');
				digits[i].transform.localPosition = new Vector3(i * digitScale.x, 0f, 0f);
			}
		}
		currentDigits = text.Length;
		return currentDigits;
	}

	public void Hide() {
		isHidden = true;
		foreach (MeshFilter digit in digits) {
			digit.gameObject.SetActive(false);
		}
	}

	public void Show() {
		isHidden = false;
		for (int i = 0; i < currentDigits; i++) {
			digits[i].gameObject.SetActive(true);
		}
	}

	Mesh GetDigitMesh(int digit) {
		// A cached mesh keeps the digitScale it was built with, so a later change moves the digits
		// but does not resize them.
		if (digitMeshes[digit] == null) {
			// Digit 3 takes u from 0.3 to 0.4. The quad hangs down from its origin by
			// digitScale.y.
			float u = digit / 10f;
			digitMeshes[digit] = new Mesh {
				vertices = new[] { new Vector3(0f, -digitScale.y, 0f), new Vector3(digitScale.x, -digitScale.y, 0f), new Vector3(0f, 0f, 0f), new Vector3(digitScale.x, 0f, 0f) },
				uv = new[] { new Vector2(u, 0f), new Vector2(u + 0.1f, 0f), new Vector2(u, 1f), new Vector2(u + 0.1f, 1f) },
				triangles = new[] { 0, 2, 1, 2, 3, 1 }
			};
		}
		return digitMeshes[digit];
	}

	/// <summary>
	/// Only the cached meshes are destroyed here; the digit children are destroyed along with this
	/// object.
	/// </summary>
	void OnDestroy() {
		foreach (Mesh m in digitMeshes) {
			if (m != null) {
				Destroy(m);
			}
		}
	}
}
