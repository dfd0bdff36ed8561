// Stand-in for LitJson (the game's fork with JsonData.Dict): reads JSON through Newtonsoft.Json into JsonData.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LitJson
{
	public enum JsonType
	{
		None,
		Object,
		Array,
		String,
		Int,
		Long,
		Double,
		Boolean
	}

	public class JsonData
	{
		readonly JsonType type;
		readonly object value;
		readonly List<JsonData> list;

		// The fork's member: the members when the value is an object, else null.
		public Dictionary<string, JsonData> Dict { get; private set; }

		JsonData(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					type = JsonType.Object;
					Dict = new Dictionary<string, JsonData>();
					foreach (var p in (JObject)token)
					{
						Dict[p.Key] = new JsonData(p.Value);
					}
					break;
				case JTokenType.Array:
					type = JsonType.Array;
					list = new List<JsonData>();
					foreach (var item in (JArray)token)
					{
						list.Add(new JsonData(item));
					}
					break;
				case JTokenType.Integer:
					value = ((JValue)token).Value;
					type = value is long l && l >= int.MinValue && l <= int.MaxValue ? JsonType.Int : JsonType.Long;
					break;
				case JTokenType.Float:
					type = JsonType.Double;
					value = token.Value<double>();
					break;
				case JTokenType.Boolean:
					type = JsonType.Boolean;
					value = token.Value<bool>();
					break;
				case JTokenType.Null:
				case JTokenType.Undefined:
					// A JSON null becomes a JsonData of type None here, whereas LitJson's
					// JsonMapper puts a C# null in its place.
					type = JsonType.None;
					break;
				default:
					type = JsonType.String;
					value = token.ToString();
					break;
			}
		}

		internal static JsonData Parse(string json)
		{
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
			{
				return new JsonData(JToken.ReadFrom(reader));
			}
		}

		public int Count
		{
			get
			{
				if (Dict != null)
				{
					return Dict.Count;
				}
				if (list != null)
				{
					return list.Count;
				}
				throw new InvalidOperationException("Instance of JsonData is not a collection");
			}
		}

		public JsonData this[string key]
		{
			// Both indexers are read-only in this stub, whereas LitJson's JsonData also lets
			// members and items be set through them.
			get { return ObjectMembers()[key]; }
		}

		public JsonData this[int index]
		{
			get
			{
				if (list == null)
				{
					throw new InvalidOperationException("Instance of JsonData is not a list");
				}
				return list[index];
			}
		}

		public bool ContainsKey(string key)
		{
			return ObjectMembers().ContainsKey(key);
		}

		public JsonType GetJsonType()
		{
			return type;
		}

		Dictionary<string, JsonData> ObjectMembers()
		{
			if (Dict == null)
			{
				throw new InvalidOperationException("Instance of JsonData is not a dictionary");
			}
			return Dict;
		}

		public static explicit operator string(JsonData data)
		{
			if (data.type != JsonType.String)
			{
				throw new InvalidCastException("Instance of JsonData doesn't hold a string");
			}
			return (string)data.value;
		}

		public override string ToString()
		{
			switch (type)
			{
				case JsonType.Object:
					return "JsonData object";
				case JsonType.Array:
					return "JsonData array";
				case JsonType.None:
					return "Uninitialized JsonData";
				default:
					return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}
	}

	public static class JsonMapper
	{
		public static JsonData ToObject(string json)
		{
			return JsonData.Parse(json);
		}
	}
}
