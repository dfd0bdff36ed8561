using System;
using System.Collections.Generic;

public class RandomRewardSet
{
	public RandomRewardSet(List<RandomRewardEntry> entries)
	{
		this.Entries = entries.ToArray();
		this.ReceivedItemEntryIndex = -1;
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
			RandomRewardEntry arg = entries[i];
			string text2 = text;
			text = string.Concat(new string[]
			{
				text2,
				"\n",
				arg.ToString()
			});
		}
		return text;
	}

	public static RandomRewardSet Parse(List<object> randomRewards, Dictionary<string, object> nextSpin, Dictionary<string, object> previousSpin)
	{
		List<RandomRewardEntry> list = new List<RandomRewardEntry>();
		for (int i = 0; i < randomRewards.Count; i++)
		{
			Dictionary<string, object> dictionary = randomRewards[i] as Dictionary<string, object>;
			string text = null;
			int num2 = 0;
			bool flag = false;
			int? num3 = null;
			string text2 = null;
			foreach (string text3 in dictionary.Keys)
			{
				if (text3 == "Type")
				{
					text = dictionary[text3].ToString();
				}
				else if (text3 == "Value")
				{
					num2 = (int)((long)dictionary[text3]);
				}
				else if (text3 == "Get")
				{
					flag = (bool)dictionary[text3];
				}
				else if (text3 == "balance")
				{
					num3 = new int?((int)((long)dictionary[text3]));
				}
				else if (text3 == "ConvertFromTheme")
				{
					text2 = (string)dictionary[text3];
				}
			}
			ConversionAttribute conversionAttribute;
			ConversionAttribute.TryParse(text, out conversionAttribute);
			RandomRewardEntry item = new RandomRewardEntry
			{
				conversionAttribute = conversionAttribute,
				value = num2,
				get = flag
			};
			if (num3 != null)
			{
				item.balance = num3.Value;
			}
			if (Theme.IsValidTheme(text2))
			{
				item.ConvertFromTheme = new Theme?(Theme.Get(text2));
			}
			list.Add(item);
		}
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
		string text = null;
		int num = 0;
		int num2 = 0;
		ConversionKey currency = ConversionKey.None;
		int? x;
		x = null;
		foreach (string text2 in meta.Keys)
		{
			if (text2 == "Type")
			{
				text = meta[text2].ToString();
				CurrencyHelper.ParseTypeString(text, out currency, out x);
			}
			else if (text2 == "Value")
			{
				num = (int)((long)meta[text2]);
			}
			else if (text2 == "spinIndex")
			{
				num2 = (int)((long)meta[text2]);
			}
		}
		if (currency == ConversionKey.None)
		{
			return default(RandomRewardSpinRequestMeta?);
		}
		return new RandomRewardSpinRequestMeta?(new RandomRewardSpinRequestMeta
		{
			currency = currency,
			value = num,
			spinIndex = num2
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

	public static RandomRewardSpinResultMeta? Parse(Dictionary<string, object> meta)
	{
		if (meta == null)
		{
			return default(RandomRewardSpinResultMeta?);
		}
		string text = null;
		int num = 0;
		int num2 = 0;
		ConversionKey balanceType = ConversionKey.None;
		int? x;
		x = null;
		foreach (string text2 in meta.Keys)
		{
			if (text2 == "balanceType")
			{
				text = meta[text2].ToString();
				CurrencyHelper.ParseTypeString(text, out balanceType, out x);
			}
			else if (text2 == "balanceValue")
			{
				num = (int)((long)meta[text2]);
			}
			else if (text2 == "spinIndex")
			{
				num2 = (int)((long)meta[text2]);
			}
		}
		if (balanceType == ConversionKey.None)
		{
			return default(RandomRewardSpinResultMeta?);
		}
		return new RandomRewardSpinResultMeta?(new RandomRewardSpinResultMeta
		{
			balanceType = balanceType,
			balanceValue = num,
			spinIndex = num2
		});
	}
}
