using System;
using System.Collections.Generic;

// An egg the player holds (currency "Egg-<type>"); the type is the instrument of the guardian it hatches.
public struct GuardianEgg {
	public ConversionAttribute conversionAttribute;

	public static GuardianEgg Get(int eggType) {
		return new GuardianEgg() { conversionAttribute = ConversionAttribute.From(ConversionKey.Egg, eggType) };
	}

	static IEnumerable<GuardianEgg> GetAll() {
		foreach (int type in Enum.GetValues(typeof(GuardianInstrumentId))) {
			yield return Get(type);
		}
	}

	public static GuardianEgg[] GetAllOwn() {
		var result = new List<GuardianEgg>();
		foreach (var egg in GetAll()) {
			if (egg.AmountOwn > 0) {
				result.Add(egg);
			}
		}
		return result.ToArray();
	}

	// Forgets the amounts kept on the device, before the account sync sends them again.
	public static void DeleteAllLocalCache() {
		foreach (var egg in GetAll()) {
			PlayerPrefSettings.DeleteKey(egg.conversionAttribute.AttributeString, false);
		}
		PlayerPrefSettings.Save();
	}

	public GuardianInstrument Instrument {
		get { return GuardianInstrument.Get((int)conversionAttribute.triggers.Value); }
	}

	public string SpriteName {
		get { return "conversion_" + conversionAttribute.AttributeString; }
	}

	public string Name {
		get { return Instrument.Id == (int)GuardianInstrumentId.None ? "Egg" : Instrument.Name + " Egg"; }
	}

	public string Description {
		get {
			var instrument = Instrument;
			return "Hatches a guardian" + (instrument.Id == (int)GuardianInstrumentId.None ? "" : " playing " + instrument.Name)
				+ " (rarity " + instrument.MinGuardianRarity + "-" + instrument.MaxGuardianRarity + ")";
		}
	}

	public int AmountOwn {
		get { return conversionAttribute.CurrentAmount; }
	}

	// The exp a theme must gather while the egg incubates (GameVars "IncubationExpEgg-<type>").
	public int? IncubationExpRequirement {
		get { return GameVarsTable.Instance.GetValueInt("IncubationExp" + conversionAttribute.AttributeString); }
	}
}
