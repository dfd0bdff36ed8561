/*
 * Holds a screen name and its dimensions; AddDimension overwrites a repeated name, and ToString
 * appends each dimension as " [name: value]".
 */
using System.Collections.Generic;
using System.Linq;

// One analytics screen view: the screen's name and its dimensions.
public class MeldaniaAnalyticsScreen
{
	public readonly string name;
	public readonly Dictionary<string, string> dimensions = new Dictionary<string, string>();

	public MeldaniaAnalyticsScreen(string name)
	{
		this.name = name;
	}

	public void AddDimension(string name, string value)
	{
		dimensions[name] = value;
	}

	public override string ToString()
	{
		return name + string.Concat(dimensions.Select(d => " [" + d.Key + ": " + d.Value + "]"));
	}
}
