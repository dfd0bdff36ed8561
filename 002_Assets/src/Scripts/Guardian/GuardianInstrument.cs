/*
 * A struct wrapping an instrument id, used to relate instruments to guardians and to theme skins.
 * Its guardian queries scan every row of GuardiansTable on each read. The None instrument counts
 * every guardian in the rarity queries and is compatible with every theme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct GuardianInstrument {
	public int Id { get; private set; }
	public static GuardianInstrument Get(GuardianInstrumentId guardianInstrumentId) {
		return Get((int)guardianInstrumentId);
	}

	public static GuardianInstrument Get(int guardianInstrumentId) {
		return new GuardianInstrument() { Id = guardianInstrumentId };
	}

	public string Name { 
		get {
			// An id outside the enum shows as its number, e.g. an undefined 42 shows "42".
			if (Enum.IsDefined(typeof(GuardianInstrumentId), Id)) {
				return ((GuardianInstrumentId)Id).ToString();
			} else {
				return Id.ToString();
			}
		}
	}

	public bool IsCompatibleWith(string themeProductId) {
		if (Id == (int)global::GuardianInstrumentId.None) {
			return true;
		}

		return (ProductsTable.Instance.GetSkinRarity(themeProductId) >= MinGuardianRarity);
	}

	public string[] AssociatedGuardians {
		get {
			var guardianIds = new List<string>();
			foreach(var guardian in GuardiansTable.Instance.ddbTable.Items) {
				if (GuardiansTable.Instance.GetGuardianInstrumentId(guardian.GetHashKey()) == Id) {
					guardianIds.Add(guardian.GetHashKey());
				}
			}
			return guardianIds.ToArray();
		}
	}

	public int MinGuardianRarity {
		get {
			// Stays int.MaxValue when no guardian matches, so IsCompatibleWith then fails unless
			// the skin rarity reaches int.MaxValue.
			var result = int.MaxValue;
			foreach(var guardian in GuardiansTable.Instance.ddbTable.Items) {
				if (Id == (int)global::GuardianInstrumentId.None || GuardiansTable.Instance.GetGuardianInstrumentId(guardian.GetHashKey()) == Id) {
					var rarity = GuardiansTable.Instance.GetGuardianRarity(guardian.GetHashKey());
					if (rarity < result) {
						result = rarity;
					}
				}
			}
			return result;
		}
	}

	public int MaxGuardianRarity {
		get {
			// Stays int.MinValue when no guardian matches.
			var result = int.MinValue;
			foreach(var guardian in GuardiansTable.Instance.ddbTable.Items) {
				if (Id == (int)global::GuardianInstrumentId.None || GuardiansTable.Instance.GetGuardianInstrumentId(guardian.GetHashKey()) == Id) {
					var rarity = GuardiansTable.Instance.GetGuardianRarity(guardian.GetHashKey());
					if (rarity > result) {
						result = rarity;
					}
				}
			}
			return result;
		}
	}

	public override string ToString () {
		return "GuardianInstrument " + Id +" (" + Name + ")";
	}
}
