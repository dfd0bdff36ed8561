/*
 * Builds a reward-wheel model from loosely typed dictionaries whose numbers arrive boxed as long.
 * Parse turns each reward dictionary into a RandomRewardEntry and the optional next-spin and
 * previous-spin dictionaries into nullable meta structs. The constructor copies the entries into
 * an array and records which entry is marked received, which ReceivedItem then exposes. Keys that
 * are missing or unknown leave the defaults, and a meta without a recognised currency becomes
 * null.
 */
using System;
using System.Collections.Generic;

public class RandomRewardSet
{
	public RandomRewardSet(List<RandomRewardEntry> entries)
	{
		this.Entries = entries.ToArray();
		this.ReceivedItemEntryIndex = -1;
		// If several entries are marked received, the last one wins; if none are, the index stays
		// -1.
		for (int i = 0; i < entries.Count; i++)
		{
			if (entries[i].get)
			{
				this.ReceivedItemEntryIndex = i;
			}
		}
	}

	public RandomRewardEntry[] Entries { get; private set; }

	public int Count
	{
		get
		{
			return this.Entries.Length;
		}
	}

	public RandomRewardEntry? ReceivedItem
	{
		get
		{
			// The bounds check turns the -1 "none received" index into null.
			if (this.ReceivedItemEntryIndex >= 0 && this.ReceivedItemEntryIndex < this.Entries.Length)
			{
				return new RandomRewardEntry?(this.Entries[this.ReceivedItemEntryIndex]);
			}
			return default(RandomRewardEntry?);
		}
	}

	public int ReceivedItemEntryIndex { get; private set; }

	public RandomRewardSpinResultMeta? PreviousSpin { get; private set; }

	public RandomRewardSpinRequestMeta? NextSpin { get; private set; }

	public override string ToString()
	{
		string text = "Random Reward Entries = " + this.Entries.Length.ToString();
		RandomRewardEntry[] entries = this.Entries;
		for (int i = 0; i < entries.Length; i++)
		{
			RandomRewardEntry entry = entries[i];
			text += "\n" + entry;
		}
		return text;
	}

	public static RandomRewardSet Parse(List<object> randomRewards, Dictionary<string, object> nextSpin, Dictionary<string, object> previousSpin)
	{
		List<RandomRewardEntry> list = new List<RandomRewardEntry>();
		for (int i = 0; i < randomRewards.Count; i++)
		{
			// Each element must be a Dictionary<string, object>, because reward.Keys is read
			// without a null check.
			Dictionary<string, object> reward = randomRewards[i] as Dictionary<string, object>;
			string typeString = null;
			int amount = 0;
			bool received = false;
			int? balance = null;
			string themeId = null;
			foreach (string key in reward.Keys)
			{
				if (key == "Type")
				{
					typeString = reward[key].ToString();
				}
				else if (key == "Value")
				{
					// The unboxing cast requires a boxed long; a boxed int throws
					// InvalidCastException.
					amount = (int)((long)reward[key]);
				}
				else if (key == "Get")
				{
					received = (bool)reward[key];
				}
				else if (key == "balance")
				{
					balance = new int?((int)((long)reward[key]));
				}
				else if (key == "ConvertFromTheme")
				{
					themeId = (string)reward[key];
				}
			}
			ConversionAttribute conversionAttribute;
			// The return value is ignored, so an unknown Type still adds an entry with whatever
			// TryParse wrote out.
			ConversionAttribute.TryParse(typeString, out conversionAttribute);
			RandomRewardEntry item = new RandomRewardEntry
			{
				conversionAttribute = conversionAttribute,
				value = amount,
				get = received
			};
			// balance keeps the entry's default unless the key was present.
			if (balance != null)
			{
				item.balance = balance.Value;
			}
			// ThemeId is null when the key is absent, and it is set only if IsValidTheme accepts
			// it.
			if (Theme.IsValidTheme(themeId))
			{
				item.ConvertFromTheme = new Theme?(Theme.Get(themeId));
			}
			list.Add(item);
		}
		// The spin metas are set after the constructor runs, through the private setters.
		return new RandomRewardSet(list)
		{
			NextSpin = RandomRewardSpinRequestMeta.Parse(nextSpin),
			PreviousSpin = RandomRewardSpinResultMeta.Parse(previousSpin)
		};
	}
}

public struct RandomRewardSpinRequestMeta
{
	public ConversionKey currency;

	public int value;

	public int spinIndex;

	public override string ToString()
	{
		return string.Concat(new object[]
		{
			"currency = ",
			this.currency,
			"\nvalue = ",
			this.value,
			"\nspinIndex = ",
			this.spinIndex
		});
	}

	public static RandomRewardSpinRequestMeta? Parse(Dictionary<string, object> meta)
	{
		if (meta == null)
		{
			return default(RandomRewardSpinRequestMeta?);
		}
		string typeString = null;
		int amount = 0;
		int index = 0;
		ConversionKey currency = ConversionKey.None;
		int? triggerCount;
		triggerCount = null;
		foreach (string key in meta.Keys)
		{
			if (key == "Type")
			{
				typeString = meta[key].ToString();
				// Only the currency is kept; the trigger count from the type string is discarded.
				CurrencyHelper.ParseTypeString(typeString, out currency, out triggerCount);
			}
			else if (key == "Value")
			{
				amount = (int)((long)meta[key]);
			}
			else if (key == "spinIndex")
			{
				index = (int)((long)meta[key]);
			}
		}
		// No Type key, or a type that parses to None, gives null rather than a meta with default
		// values.
		if (currency == ConversionKey.None)
		{
			return default(RandomRewardSpinRequestMeta?);
		}
		return new RandomRewardSpinRequestMeta?(new RandomRewardSpinRequestMeta
		{
			currency = currency,
			value = amount,
			spinIndex = index
		});
	}
}

public struct RandomRewardSpinResultMeta
{
	public ConversionKey balanceType;

	public int balanceValue;

	public int spinIndex;

	public override string ToString()
	{
		return string.Concat(new object[]
		{
			"balanceType = ",
			this.balanceType,
			"\nbalanceValue = ",
			this.balanceValue,
			"\nspinIndex = ",
			this.spinIndex
		});
	}

	/// <summary>
	/// Mirrors the request parser but reads balanceType and balanceValue, and gives null under the
	/// same rules.
	/// </summary>
	public static RandomRewardSpinResultMeta? Parse(Dictionary<string, object> meta)
	{
		if (meta == null)
		{
			return default(RandomRewardSpinResultMeta?);
		}
		string typeString = null;
		int amount = 0;
		int index = 0;
		ConversionKey balanceType = ConversionKey.None;
		int? triggerCount;
		triggerCount = null;
		foreach (string key in meta.Keys)
		{
			if (key == "balanceType")
			{
				typeString = meta[key].ToString();
				CurrencyHelper.ParseTypeString(typeString, out balanceType, out triggerCount);
			}
			else if (key == "balanceValue")
			{
				amount = (int)((long)meta[key]);
			}
			else if (key == "spinIndex")
			{
				index = (int)((long)meta[key]);
			}
		}
		if (balanceType == ConversionKey.None)
		{
			return default(RandomRewardSpinResultMeta?);
		}
		return new RandomRewardSpinResultMeta?(new RandomRewardSpinResultMeta
		{
			balanceType = balanceType,
			balanceValue = amount,
			spinIndex = index
		});
	}
}
