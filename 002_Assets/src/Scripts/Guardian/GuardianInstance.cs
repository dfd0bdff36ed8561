/*
 * A struct holding an account-owned guardian instance id. Per-instance values such as exp, level
 * and hosting theme come from AccountGuardiansTable, while species data comes through the Guardian
 * built from the instance's GuardianId. Every property re-reads the tables, so each access repeats
 * the lookups instead of using stored values.
 */
using UnityEngine;

public struct GuardianInstance {
	public string Id { get; private set; }
	public static GuardianInstance Get(string guardianInstanceId) {
		return new GuardianInstance() { Id = guardianInstanceId };
	}

	public string GuardianId {
		get {
			return AccountGuardiansTable.Instance.GetGuardianId(Id);
		}
	}
	public Guardian Guardian {
		get {
			return global::Guardian.Get(GuardianId);
		}
	}
	public string Name {
		get {
			return Guardian.Name;
		}
	}
	public int Rarity {
		get {
			return Guardian.Rarity;
		}
	}
	public string HostingThemeProductId {
		get {
			return AccountGuardiansTable.Instance.GetGuardianInstanceHostingThemeId(Id);
		}
	}
	public int Exp {
		get {
			return AccountGuardiansTable.Instance.GetGuardianInstanceExp(Id);
		}
	}
	public int Level {
		get {
			return AccountGuardiansTable.Instance.GetGuardianInstanceLevel(Id);
		}
	}
	/// <summary>
	/// Maxed is judged by total Exp reaching the species EvolveExp, not by the stored Level.
	/// </summary>
	public bool IsLevelMaxed {
		get {
			return Exp >= Guardian.EvolveExp;
		}
	}
	public float ExpProgress {
		get {
			if (IsLevelMaxed) {
				return 1f;
			} else {
				// Example: EvolveExp 100 and MaxLevel 5 give ExpPerLevel 25, so Exp 60 yields (60
				// % 25) / 25 = 0.4.
				return ((float)(Exp % Guardian.ExpPerLevel) / (float)Guardian.ExpPerLevel);
			}
		}
	}
	public int LastUpdate { 
		get {
			return AccountGuardiansTable.Instance.GetGuardianInstanceLastUpdated(Id);
		}
	}

	public bool HasNextEvolution {
		get {
			var children = GuardiansTable.Instance.GetEvolutionTreeNode(Guardian.Id).children;
			return children != null && children.Length > 0;
		}
	}

	public bool IsEligibleToEvolve {
		get {
			return IsLevelMaxed && HasNextEvolution;
		}
	}

	public bool IsValid {
		get {
			return !string.IsNullOrEmpty(Id) && AccountGuardiansTable.Instance.GetGuardianInstance(Id) != null;
		}
	}

	public override string ToString () {
		return "GuardianInstance " + Name +"(" + Id + ")";
	}
}
