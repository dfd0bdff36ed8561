// Stand-in for Unity's JsonUtility over Newtonsoft.Json, with Unity's rules: instance fields only (public or [SerializeField], not readonly or
// [NonSerialized]) whose type is a primitive, string, enum, [Serializable] class/struct, engine struct, or an array/List<T> of those.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityFieldResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		public static T FromJson<T>(string json)
		{
			// Any T that Newtonsoft can build is read here, a top-level array included, while
			// Unity's JsonUtility reads only a plain class or struct.
			return JsonConvert.DeserializeObject<T>(json, settings);
		}

		public static string ToJson(object obj)
		{
			return obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
		}

		class UnityFieldResolver : DefaultContractResolver
		{
			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				List<Type> chain = new List<Type>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				{
					chain.Insert(0, t);
				}
				List<JsonProperty> list = new List<JsonProperty>();
				foreach (Type t in chain)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !IsSerializable(f.FieldType, true))
						{
							continue;
						}
						JsonProperty p = CreateProperty(f, memberSerialization);
						p.Readable = p.Writable = true;
						p.ValueProvider = new NullAsEmpty(p.ValueProvider, f.FieldType);
						list.Add(p);
					}
				}
				return list;
			}

			static bool IsSerializable(Type t, bool allowCollection)
			{
				if (t.IsPrimitive || t.IsEnum || t == typeof(string))
				{
					return true;
				}
				if (t.IsArray)
				{
					return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
				}
				if (t.IsGenericType)
				{
					return allowCollection && t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0], false);
				}
				if (t.IsAbstract || t.IsInterface || t.Assembly == typeof(object).Assembly)
				{
					return false;
				}
				return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Assembly == typeof(JsonUtility).Assembly);
			}
		}

		// Unity writes a null string as "", and a null array or list as [].
		class NullAsEmpty : IValueProvider
		{
			readonly IValueProvider inner;
			readonly Type type;

			public NullAsEmpty(IValueProvider inner, Type type)
			{
				this.inner = inner;
				this.type = type;
			}

			public object GetValue(object target)
			{
				object v = inner.GetValue(target);
				if (v != null)
				{
					return v;
				}
				if (type == typeof(string))
				{
					return "";
				}
				if (type.IsArray)
				{
					return Array.CreateInstance(type.GetElementType(), 0);
				}
				// A null field of a Serializable class is written as null here, while Unity writes
				// such a field as an object of default values.
				return type.IsGenericType ? Activator.CreateInstance(type) : null;
			}

			public void SetValue(object target, object value)
			{
				inner.SetValue(target, value);
			}
		}
	}
}
