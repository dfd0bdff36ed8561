/*
 * A lightweight struct that holds only a guardian id. Every other property reads the matching row
 * from GuardiansTable.Instance on each access, so nothing is cached and values follow whatever the
 * table currently holds. Get never checks that the id exists; IsValid does that.
 */
using UnityEngine;

public struct Guardian {
	public string Id { get; private set; }
	public static Guardian Get(string guardianId) {
		return new Guardian() { Id = guardianId };
	}

	public string Name {
		get {
			return GuardiansTable.Instance.GetGuardianName(Id);
		}
	}

	public GuardianInstrument Instrument {
		get {
			return GuardianInstrument.Get(GuardiansTable.Instance.GetGuardianInstrumentId(Id));
		}
	}

	public int Rarity {
		get { return GuardiansTable.Instance.GetGuardianRarity(Id); }
	}

	public int MaxLevel { 
		get { return GuardiansTable.Instance.GetGuardianMaxLevel(Id); }
	}

	// Cost
	public int EvolveExp {
		get { return GuardiansTable.Instance.GetGuardianEvolveExp(Id); }
	}

	public int EvolveStardust {
		get { return GuardiansTable.Instance.GetGuardianEvolveStardust(Id); }
	}

	// Derived from Cost
	public int ExpPerLevel { 
		get { return GuardiansTable.Instance.GetGuardianExpPerLevel(Id); }
	}

	/// <summary>
	/// Null when the row has no ExclusiveTo value or the id is unknown.
	/// </summary>
	public Theme? ExclusiveTheme {
		get {
			var themeId = (GuardiansTable.Instance.GetExclusiveToThemeId(Id));
			if (string.IsNullOrEmpty(themeId)) {
				return null;
			}
			return Theme.Get(themeId);
		}
	}

	public bool IsExclusive {
		get {
			return ExclusiveTheme != null;
		}
	}

	public GuardianEvolutionNode EvolutionNode {
		get {
			return GuardiansTable.Instance.GetEvolutionTreeNode(this.Id);
		}
	}

	public bool IsValid {
		get {
			return !string.IsNullOrEmpty(this.Id) && GuardiansTable.Instance.GetGuardian(this.Id) != null;
		}
	}

	public override string ToString () {
		return "Guardian " + Name;
	}
}
