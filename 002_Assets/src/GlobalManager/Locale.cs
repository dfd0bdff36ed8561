using UnityEngine;
using System;
using System.Reflection;

/// <summary>
/// Locale is a commonly accessible flat map / database where attributes and methods are locaization aware (based on the current language selected).
/// </summary>
public static class Locale
{
	/// <summary>
	/// Gets the strings for the current locale.
	/// </summary>
	public static LocaleStrings Strings { get; internal set; }

	/// <summary>
	/// Never returns null: an empty key, no active strings, no matching field or a null field value
	/// all give an empty string.
	/// </summary>
	public static string GetString(string key) 
	{
		if(string.IsNullOrEmpty(key)) return string.Empty;
		
		var localeStrings = Strings;
		
		if(localeStrings == null) 
		{
			return string.Empty;
		}
		
		// The key must equal a public field name exactly, case included.
		var field = localeStrings.GetType().GetField(key);
		
		if(field == null) 
		{
			return string.Empty;
		}
		
		var fieldValue = field.GetValue(localeStrings);
		
		if(fieldValue == null)
		{
			return string.Empty;
		}
		
		return fieldValue.ToString();	
	}
	
	#region TEXT COLOR
	public static string GetColorString(string key) 
	{
		return TextColor.Replace(GetString(key));
	}
	#endregion
}
