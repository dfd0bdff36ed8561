/*
 * Draws a guardian evolution tree by instantiating one GuardianTreeUINode per guardian under
 * rootUI. Update rebuilds the whole UI whenever guardianId changes. The value "0" puts every root
 * guardian's tree under a shrunken dummy node; any other id draws that guardian's full tree with
 * its node selected.
 */
using UnityEngine;


public class GuardianTreeUI : MonoBehaviour {


	public GuardianTreeUINode uiNodePrefab;
	public GameObject rootUI;
	GuardianTreeUINode rootNode;
	string lastGuardianId;
	public string guardianId = "0";

	void Update () {
		if (!string.IsNullOrEmpty(guardianId)) {
			// lastGuardianId starts null, so the first Update builds the tree for the initial
			// guardianId.
			if (lastGuardianId != guardianId) {
				if (rootNode != null) {
					Destroy(rootNode.gameObject);
				}

				if (guardianId == "0") {
					rootNode = Instantiate(uiNodePrefab);
					rootNode.SetDummyNode();
					var _rootGuardianIds = GuardiansTable.Instance.GetRootGuardians();
					foreach (var _rootGuardianId in _rootGuardianIds) {
						CreateNode(Guardian.Get(_rootGuardianId), rootNode);
					}
				} else {
					rootNode = CreateNode(Guardian.Get(guardianId).EvolutionNode.root.Guardian);
				}
				rootNode.gameObject.transform.SetParent(rootUI.transform, false);

				lastGuardianId = guardianId;
			}
		}
	}

	/// <summary>
	/// Recurses depth-first through the evolution node's children; each child is parented under
	/// treeNode's childrenRoot and joins its children list through Setup.
	/// </summary>
	public GuardianTreeUINode CreateNode(Guardian guardian, GuardianTreeUINode parentNode = null) {
		var treeNode = Instantiate(uiNodePrefab);
		treeNode.Setup(guardian.EvolutionNode, parentNode);

		if (guardianId == guardian.Id) {
			treeNode.Select();
		}

		if (parentNode != null) {
			treeNode.transform.SetParent(parentNode.childrenRoot.transform, false);
		}

		if (guardian.EvolutionNode.children != null) {
			foreach (var childNode in guardian.EvolutionNode.children) {
				CreateNode(childNode.Guardian, treeNode);
			}
		}
		return treeNode;
	}
}
