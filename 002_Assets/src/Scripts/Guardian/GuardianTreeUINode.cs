/*
 * One box in the evolution tree UI, showing a guardian's name, rarity, exclusive theme and icon.
 * Each frame it sizes its collider to the widgets under it and lays its child nodes out to its
 * right. Child nodes register in the parent's children list through Setup, and that list drives
 * the layout.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuardianTreeUINode : MonoBehaviour {

	public GameObject childrenRoot;
	public UITexture icon;
	public UILabel name;
	public RarityStarWidget rarity;
	public BoxCollider bound;
	public LineRenderer line;
	public ProductIcon exclusiveTheme;
	public GameObject select;
	public GuardianTreeUINode uiNodePrefab;
	public GuardianEvolutionNode Node { get; private set; }

	GuardianTreeUINode parentUI;
	List<GuardianTreeUINode> children = new List<GuardianTreeUINode>();

	void Awake() {
		Unselect();
	}

	public void Unselect() {
		this.select.gameObject.SetActive(false);
	}

	public void Select() {
		this.select.gameObject.SetActive(true);
	}

	public void SetDummyNode() {
		this.name.gameObject.SetActive(false);
		this.exclusiveTheme.gameObject.SetActive(false);
		this.rarity.gameObject.SetActive(false);
		this.line.gameObject.SetActive(false);
		// Hides everything except the icon and shrinks the icon to a fifth of its size.
		this.icon.gameObject.transform.localScale *= 0.2f;
	}

	public void Setup(GuardianEvolutionNode node, GuardianTreeUINode parentUI = null) {
		this.parentUI = parentUI;
		this.Node = node;
		if (parentUI != null) {
			parentUI.children.Add (this);
		}

		this.name.text = node.Guardian.Name;
		this.rarity.Set(node.Guardian.Rarity);
		this.exclusiveTheme.gameObject.SetActive(node.Guardian.IsExclusive);
		if (node.Guardian.IsExclusive) {
			this.exclusiveTheme.Set(node.Guardian.ExclusiveTheme.Value.Id);
		}
		// The icon arrives asynchronously; a null bundle leaves the texture unchanged.
		GuardianAssetHelper.GetGuardianAssetBundle(node.guardianId, (ab) => {
			if (ab == null) {
				return;
			}
			icon.mainTexture = ab.LoadAsset<Texture2D>("ico_guardian_" + node.guardianId);
		});
	}

	void Update() {
		UpdateBound();
		UpdateChildrenPosition();
	}

	/// <summary>
	/// The bounds cover all widgets under this node, child nodes included, so a node's height spans
	/// its whole subtree and sibling subtrees do not overlap.
	/// </summary>
	void UpdateBound() {
		var selfBounds = NGUIMath.CalculateRelativeWidgetBounds (base.gameObject.transform);
		this.bound.center = selfBounds.center;
		this.bound.size = selfBounds.size;
	}

	/// <summary>
	/// Stacks children vertically, centred on this node, 500 units to the right with a 50-unit gap.
	/// Heights 100 and 60 give a total of 210, so the first child sits at y 55 and the second at y
	/// -75.
	/// </summary>
	void UpdateChildrenPosition() {
		if (children.Count == 0) {
			return;
		}
		int YEILD = 50;
		float totalChildrenHeight = 0;
		foreach (var child in children) {
			totalChildrenHeight += child.bound.size.y;
		}
		totalChildrenHeight += (children.Count - 1) * YEILD;
		float firstChildPosY = totalChildrenHeight / 2.0f;
		float lastChildY = 0;
		foreach (var child in children) {
			firstChildPosY -= lastChildY;
			firstChildPosY -= child.bound.size.y / 2.0f;
			child.transform.localPosition = new Vector3(500, firstChildPosY, 0);
			child.line.SetPosition(1, new Vector3(-500,- firstChildPosY , 0));
			lastChildY = child.bound.size.y / 2.0f + YEILD;
		}
	}
}
