/*
 * Singleton access to the Guardians data table, keyed by GuardianId, with typed getters over each
 * row's attributes. It also builds an evolution tree from each row's ParentId. Getters return a
 * fixed default (null, 0, or 1 for rarity) when the id is unknown. GetEvolutionTreeNode builds the
 * whole tree containing a guardian, caches every node by guardian id and returns the requested
 * node; other code reads those nodes' root and children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GuardiansTable : TableBase {

	/// <summary>
	/// Creates the instance and configures it with the generic scan script, a hashed cache name,
	/// the Guardians table and its GuardianId key, so Instance exists before first use.
	/// </summary>
	static GuardiansTable() {
		Instance = new GuardiansTable();
		Instance.Setup(
			ServerScripts.Core_GenericScan, 
			EncodeHelper.Md5Hash("guardians.cache"), 
			"Guardians",
			"GuardianId",
			null);
	}

	/// <summary>
	/// Maps each guardian id of a built tree to its node; an entry is reused until that node
	/// reports IsOutdated.
	/// </summary>
	Dictionary<string, GuardianEvolutionNode> evolutionNodeCache = new Dictionary<string, GuardianEvolutionNode>();

	#region Setup and Singleton
	public GuardiansTable() {}

	public static GuardiansTable Instance { get; private set; }
	#endregion

	#region Get Info
	public DdbItem GetGuardian(string guardianId) {
		return ddbTable.GetItem(guardianId);
	}

	public DdbItem GetParentGuardian(string guardianId) {
		var parentId = GetParentGuardianId (guardianId);
		if (string.IsNullOrEmpty(parentId)) {
			return null;
		}
		return GetGuardian(parentId);
	}

	/// <summary>
	/// A missing row and an empty ParentId both return null, so callers treat either as a root.
	/// </summary>
	public string GetParentGuardianId(string guardianId) {
		var guardian = GetGuardian(guardianId);
		if (guardian == null) {
			return null;
		}
		var parentId = guardian.GetAttribute("ParentId");
		if (string.IsNullOrEmpty(parentId)) {
			return null;
		}
		return parentId;
	}

	/// <summary>
	/// Scans every row for those whose ParentId equals guardianId; the result is empty, not null,
	/// when there are none.
	/// </summary>
	public string[] GetChildrenGuardianIds(string guardianId) {
		var childrenGuardianIds = new List<string>();
		foreach (var guardian in ddbTable.Items) {
			var _parentGuardianId = GetParentGuardianId(guardian.GetHashKey());
			if (!string.IsNullOrEmpty(_parentGuardianId) && _parentGuardianId.Equals(guardianId)) {
				childrenGuardianIds.Add(guardian.GetHashKey());
			}
		}
		return childrenGuardianIds.ToArray();
	}

	public string[] GetRootGuardians() {
		var tmpList = new List<string>();
		foreach (var guardian in ddbTable.Items) {
			var _parentId = GetParentGuardianId(guardian.GetHashKey());
			if (string.IsNullOrEmpty(_parentId)) {
				tmpList.Add(guardian.GetHashKey());
			}
		}
		return tmpList.ToArray();	
	}

	public string[] GetGuardiansOfInstrument(int instrumentId) {
		var tmpList = new List<string>();
		foreach (var guardian in ddbTable.Items) {
			var _instrumentId = GetGuardianInstrumentId(guardian.GetHashKey());
			if (_instrumentId == instrumentId) {
				tmpList.Add(guardian.GetHashKey());
			}
		}
		return tmpList.ToArray();	
	}

	/// <summary>
	/// Reads Name_&lt;code&gt; for the given or active language first and falls back to the plain
	/// Name attribute when that is empty; an unknown id returns null.
	/// </summary>
	public string GetGuardianName(string guardianId, string languageCode = null) {
		if (string.IsNullOrEmpty(languageCode)) {
			languageCode = LocaleSetting.ActiveLanguage;
		}

		var guardian = GetGuardian(guardianId);
		if (guardian == null) {
			return null;
		}
		var localizedName = guardian.GetAttribute ("Name_" + languageCode);
		if (!string.IsNullOrEmpty (localizedName)) {
			return localizedName;
		}
		return guardian.GetAttribute ("Name");
	}

	public int GetGuardianEvolveStardust(string guardianId) {
		var guardian = GetGuardian(guardianId);
		if (guardian == null) {
			return 0;
		}
		return guardian.GetAttributeInt ("EvolveStardust", 0);
	}

	public int GetGuardianReleaseStardust(string guardianId) {
		var guardian = GetGuardian(guardianId);
		if (guardian == null) {
			return 0;
		}
		return guardian.GetAttributeInt ("ReleaseStardust", 0);
	}

	/// <summary>
	/// Rarity defaults to 1, not 0, for an unknown id or a missing attribute.
	/// </summary>
	public int GetGuardianRarity(string guardianId) {
		var guardian = GetGuardian(guardianId);
		if (guardian == null) {
			return 1;
		}
		return guardian.GetAttributeInt ("Rarity", 1);
	}

	public int GetGuardianInstrumentId(string guardianId) {
		var guardian = GetGuardian(guardianId);
		if (guardian == null) {
			return 0;
		}
		return guardian.GetAttributeInt ("InstrumentId");
	}

	public int GetGuardianEvolveExp(string guardianId) {
		var guardian = GetGuardian(guardianId);
		if (guardian == null) {
			return 0;
		}
		return guardian.GetAttributeInt ("EvolveExp", 0);
	}

	public int GetGuardianMaxLevel(string guardianId) {
		var guardian = GetGuardian(guardianId);
		if (guardian == null) {
			return 0;
		}
		return guardian.GetAttributeInt ("MaxLevel", 0);
	}

	/// <summary>
	/// Spreads EvolveExp over MaxLevel - 1 level-ups with integer division: EvolveExp 100 with
	/// MaxLevel 5 gives 25, and with MaxLevel 4 gives 33. A MaxLevel of 1 or less returns 0.
	/// </summary>
	public int GetGuardianExpPerLevel(string guardianId) {
		var guardian = GetGuardian(guardianId);
		if (guardian == null) {
			return 0;
		}
		var maxLevel = GetGuardianMaxLevel(guardianId);
		if (maxLevel <= 1) {
			return 0;
		}
		return GetGuardianEvolveExp(guardianId) / (maxLevel - 1);
	}

	public float GetGuardianChance(string guardianId) {
		var guardian = GetGuardian(guardianId);
		if (guardian == null) {
			return 0;
		}
		return guardian.GetAttributeFloat ("Chance");
	}

	public bool IsExlusiveGuardian(string guardianId) {
		return !string.IsNullOrEmpty(GetExclusiveToThemeId(guardianId));
	}

	public string GetExclusiveToThemeId(string guardianId) {
		var guardian = GetGuardian(guardianId);
		if (guardian == null) {
			return null;
		}
		return guardian.GetAttribute ("ExclusiveTo");
	}

	public Guardian[] GetExclusiveGuardiansOfTheme(Theme theme) {
		var guardianList = new List<Guardian>();
		foreach (var ddbItem in ddbTable.Items) {
			var guardian = Guardian.Get(ddbItem.GetHashKey());
			if (guardian.ExclusiveTheme != null) {
				if (guardian.ExclusiveTheme.Value.Id == theme.Id) {
					guardianList.Add(guardian);
				}
			}
		}
		return guardianList.ToArray();
	}

	public Guardian[] GetGuardiansWithRarity(int rarity) {
		var guardianList = new List<Guardian>();
		foreach (var ddbItem in ddbTable.Items) {
			var guardian = Guardian.Get(ddbItem.GetHashKey());
			if (guardian.Rarity == rarity) {
				guardianList.Add(guardian);
			}
		}
		return guardianList.ToArray();
	}

	/// <summary>
	/// The attribute name joins a two-digit level and the ability type's integer value: level 3
	/// with a type whose value is 2 reads Ability_03_2.
	/// </summary>
	public float GetGuardianAbilityValue(string guardianId, int abilityLevel, GuardianAbilityType guardianAbilityType) {
		var guardian = GetGuardian(guardianId);
		if (guardian == null) {
			return 0;
		}

		return guardian.GetAttributeFloat("Ability_" + abilityLevel.ToString("00") + "_" + (int)guardianAbilityType);
	}
	#endregion

	#region Evolution Tree
	/// <summary>
	/// Walks ParentId links upward until one is empty and returns the last id reached. For C whose
	/// parent is B whose parent is A, it returns A; a guardian with no parent returns itself.
	/// </summary>
	public string GetEvolutionTreeRootGuardianId(string guardianId) {
		var _guardianId = guardianId;
		string result = null;
		do {
			result = _guardianId;
			_guardianId = GetParentGuardianId(_guardianId);
		}
		while (!string.IsNullOrEmpty(_guardianId));

		return result;
	}

	/// <summary>
	/// Resolves the root first, then returns the cached node for guardianId if it is present and
	/// not outdated. Otherwise it rebuilds the whole tree from the root, which refreshes the cache
	/// for every node in it. It then returns the node whose id matched, or null if none did.
	/// </summary>
	public GuardianEvolutionNode GetEvolutionTreeNode(string guardianId) {
		var rootGuardianId = GetEvolutionTreeRootGuardianId(guardianId);
		if (string.IsNullOrEmpty(rootGuardianId)) {
			return null;
		}

		if (evolutionNodeCache.ContainsKey(guardianId) && !evolutionNodeCache[guardianId].IsOutdated) {
			return evolutionNodeCache[guardianId];
		}

		GuardianEvolutionNode resultNode = null;
		var rootNode = new GuardianEvolutionNode();
		rootNode.guardianId = rootGuardianId;
		GenerateEvolutionTreeChildNodes(rootNode, rootNode, guardianId, ref resultNode);
		return resultNode;
	}

	/// <summary>
	/// Depth-first builder. It stamps each node with its root and the current recordedTableVersion,
	/// marks it as the result when its id matches, and caches it. It then creates and recurses into
	/// one node per child before setting parent.children. Each call scans the whole table for
	/// children, so a tree of k nodes costs k full scans.
	/// </summary>
	void GenerateEvolutionTreeChildNodes(GuardianEvolutionNode root, GuardianEvolutionNode parent, string resultId, ref GuardianEvolutionNode resultNode) {
		parent.root = root;
		parent.guardiansTableVersion = recordedTableVersion;
		if (parent.guardianId.Equals(resultId)) {
			resultNode = parent;
		}

		evolutionNodeCache[parent.guardianId] = parent;

		var children = GetChildrenGuardianIds(parent.guardianId);
		if (children == null || children.Length == 0) {
			return;
		}

		var tmpList = new List<GuardianEvolutionNode>();
		foreach (var child in children) {
			var tmp = new GuardianEvolutionNode();
			tmp.guardianId = child;
			tmp.root = root;
			tmp.parent = parent;
			tmpList.Add(tmp);
			GenerateEvolutionTreeChildNodes(root, tmp, resultId, ref resultNode);
		}
		parent.children = tmpList.ToArray();
	}

	/// <summary>
	/// Returns true only when a strict ancestor of lineageGuardianId equals ancestorGuardianId; a
	/// guardian is not its own ancestor.
	/// </summary>
	public bool IsEvolutionAncestor(string ancestorGuardianId, string lineageGuardianId) {
		var _guardianId = lineageGuardianId;
		while (!string.IsNullOrEmpty(_guardianId)) {
			_guardianId = GetParentGuardianId(_guardianId);
			if (!string.IsNullOrEmpty(_guardianId) && _guardianId.Equals(ancestorGuardianId)) {
				return true;
			}
		}
		return false;
	}

	#endregion

}
