/*
 * Describes summon tickets as gacha ConversionAttributes keyed by a rarity range. GetAll builds
 * one ticket per range, GetAllOwn filters those by owned amount, and DeleteAllLocalCache clears
 * each ticket's stored key. The display members turn the range into text.
 */
using System.Collections.Generic;

// A summon ticket the player holds (currency "Gacha-<min>o<max>"): summons a guardian of rarity min to max.
public struct GuardianGacha {
	const int HighestRarity = 6;

	public ConversionAttribute ConversionAttribute { get; private set; }

	public static GuardianGacha Get(ConversionAttribute conversionAttribute) {
		return new GuardianGacha() { ConversionAttribute = conversionAttribute };
	}

	/// <summary>
	/// Yields every range with 1 ≤ min ≤ max ≤ 6, in the order 1-1, 1-2 … 6-6, which makes 21
	/// tickets in all.
	/// </summary>
	static IEnumerable<GuardianGacha> GetAll() {
		for (int min = 1; min <= HighestRarity; min++) {
			for (int max = min; max <= HighestRarity; max++) {
				yield return Get(ConversionAttribute.From(ConversionKey.Gacha, min, null, max));
			}
		}
	}

	public static GuardianGacha[] GetAllOwn() {
		var result = new List<GuardianGacha>();
		foreach (var gacha in GetAll()) {
			// Unowned ranges are left out, so the array may be empty.
			if (gacha.AmountOwn > 0) {
				result.Add(gacha);
			}
		}
		return result.ToArray();
	}

	// Forgets the amounts kept on the device, before the account sync sends them again.
	public static void DeleteAllLocalCache() {
		foreach (var gacha in GetAll()) {
			PlayerPrefSettings.DeleteKey(gacha.ConversionAttribute.AttributeString, false);
		}
		// Saved once, after every key is removed.
		PlayerPrefSettings.Save();
	}

	public int MinRarity {
		get { return ConversionAttribute.triggers.Value; }
	}

	public int MaxRarity {
		get { return ConversionAttribute.triggers2.Value; }
	}

	public bool IsValid {
		get { return ConversionAttribute.conversionKey == ConversionKey.Gacha && ConversionAttribute.IsValid; }
	}

	public int AmountOwn {
		get { return ConversionAttribute.CurrentAmount; }
	}

	public string SpriteName {
		get { return "conversion_" + ConversionAttribute.AttributeString; }
	}

	string RarityText {
		// Equal ends collapse: 3 to 3 reads "3★", while 2 to 4 reads "2-4★".
		get { return MinRarity == MaxRarity ? MinRarity + "★" : MinRarity + "-" + MaxRarity + "★"; }
	}

	public string DisplayName {
		get { return Locale.Strings.shopHeader_guardianGacha + " " + RarityText; }
	}

	public string Description {
		get { return "Summons a guardian of rarity " + RarityText + " to the theme."; }
	}
}
