/*
 * Holds an event's fields, of which only the dimensions can change after construction, and renders
 * them all as one log line.
 */
using System.Collections.Generic;
using System.Linq;

// One analytics event: category, action, an optional label and value, and its dimensions.
public class MeldaniaAnalyticsEvent
{
	public readonly string category;
	public readonly string action;
	public readonly string label;
	public readonly long? value;
	public readonly Dictionary<string, string> dimensions = new Dictionary<string, string>();

	public MeldaniaAnalyticsEvent(string category, string action)
	{
		this.category = category;
		this.action = action;
	}

	public MeldaniaAnalyticsEvent(string category, string action, string label) : this(category, action)
	{
		this.label = label;
	}

	public MeldaniaAnalyticsEvent(string category, string action, string label, long value) : this(category, action, label)
	{
		this.value = value;
	}

	public void AddDimension(string name, string value)
	{
		dimensions[name] = value;
	}

	public override string ToString()
	{
		// Example: category "shop", action "buy", label "gem", value 5 and dimension tier=2 give
		// "shop / buy / gem = 5 [tier: 2]"; a missing label or value leaves its part out.
		return category + " / " + action + (label != null ? " / " + label : "") + (value.HasValue ? " = " + value : "") +
			string.Concat(dimensions.Select(d => " [" + d.Key + ": " + d.Value + "]"));
	}
}
