// Stand-in for the MiniJSON class: parses and writes JSON through Newtonsoft.Json in MiniJSON's shapes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class MiniJSON
{
	// Dictionary<string,object>, List<object>, long, double, bool, string or null; null when the text is not JSON.
	public static object Deserialize(string json)
	{
		if (json == null)
		{
			return null;
		}
		try
		{
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
			{
				return ToPlain(JToken.ReadFrom(reader));
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	public static string Serialize(object obj)
	{
		var sw = new StringWriter();
		using (var writer = new JsonTextWriter(sw))
		{
			Write(writer, obj);
		}
		return sw.ToString();
	}

	static object ToPlain(JToken token)
	{
		switch (token.Type)
		{
			case JTokenType.Object:
				var dict = new Dictionary<string, object>();
				foreach (var p in (JObject)token)
				{
					dict[p.Key] = ToPlain(p.Value);
				}
				return dict;
			case JTokenType.Array:
				var list = new List<object>();
				foreach (var item in (JArray)token)
				{
					list.Add(ToPlain(item));
				}
				return list;
			case JTokenType.Integer:
				var v = ((JValue)token).Value;
				// An integer too large for long becomes a double here, whereas MiniJSON's own
				// parser reads every number without a decimal point through long.
				return v is long ? v : (double)(System.Numerics.BigInteger)v;
			case JTokenType.Float:
				return token.Value<double>();
			case JTokenType.Boolean:
				return token.Value<bool>();
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				return token.ToString();
		}
	}

	static void Write(JsonWriter w, object value)
	{
		if (value == null)
		{
			w.WriteNull();
		}
		else if (value is string || value is bool)
		{
			w.WriteValue(value);
		}
		else if (value is IDictionary dict)
		{
			w.WriteStartObject();
			foreach (DictionaryEntry e in dict)
			{
				w.WritePropertyName(e.Key.ToString());
				Write(w, e.Value);
			}
			w.WriteEndObject();
		}
		else if (value is IList list)
		{
			w.WriteStartArray();
			foreach (var item in list)
			{
				Write(w, item);
			}
			w.WriteEndArray();
		}
		else if (!(value is Enum) && Type.GetTypeCode(value.GetType()) >= TypeCode.SByte && Type.GetTypeCode(value.GetType()) <= TypeCode.Decimal)
		{
			w.WriteValue(value);
		}
		else
		{
			w.WriteValue(value.ToString());
		}
	}
}
