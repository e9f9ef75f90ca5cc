using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.AdfEmitter.Converters
{
	/// <summary>
	/// Rebuilds model nodes from JSON. Node references stored as guid strings are only resolved
	/// after the whole tree has been read. The converter only reads: writing is left to the
	/// serializer.
	/// </summary>
	public class AstNodeConverter : JsonConverter
	{
		private readonly bool _useCamelCasing;

		private readonly string _typeNameOverride;

		private readonly System.Reflection.Assembly _typesAssembly;

		private readonly Type _astNode;

		private readonly IEnumerable<Type> _knownTypes;

		private readonly Dictionary<string, object> _guidTable;

		private readonly List<BindingObject> _bindingObjects;

		/// <summary>
		/// With no astNode given, AstRootNode is the root type. Type names in the JSON are then
		/// looked up only in that type's assembly.
		/// </summary>
		public AstNodeConverter(bool useCamelCasing = false, string typeNameOverride = "bimlObjectType", Type astNode = null)
		{
			if (astNode == null)
			{
				astNode = typeof(AstRootNode);
			}
			_typesAssembly = astNode.Assembly;
			_astNode = astNode;
			_useCamelCasing = useCamelCasing;
			_typeNameOverride = typeNameOverride;
			_knownTypes = GetTypes(_typesAssembly);
			_guidTable = new Dictionary<string, object>();
			_bindingObjects = new List<BindingObject>();
		}

		/// <summary>
		/// Skips enums, interfaces and open generics. Nested public types report IsPublic false, so
		/// with publicOnly any nested type that is not private is still kept.
		/// </summary>
		private static IEnumerable<Type> GetTypes(System.Reflection.Assembly assembly, bool publicOnly = true)
		{
			Type[] types = assembly.GetTypes();
			List<Type> returnTypes = new List<Type>();
			Type[] array = types;
			foreach (Type type in array)
			{
				if (type.IsEnum || type.IsInterface || type.IsGenericTypeDefinition)
				{
					continue;
				}
				if (publicOnly && !type.IsPublic)
				{
					if (!type.IsNested || type.IsNestedPrivate)
					{
						continue;
					}
				}
				returnTypes.Add(type);
			}
			return returnTypes.ToArray();
		}

		/// <summary>
		/// The type-name field is matched against the simple Name only. First throws if no known
		/// type has that name. Every node type needs a constructor that takes the parent, which is
		/// null for the root.
		/// </summary>
		protected object Create(Type objectType, JObject jObject, object parent)
		{
			if (jObject[_typeNameOverride] != null)
			{
				string typeName = jObject[_typeNameOverride].ToString();
				return Activator.CreateInstance(_knownTypes.First((Type x) => typeName == x.Name), parent);
			}
			return Activator.CreateInstance(objectType, parent);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Keeps date-like strings as plain strings, so ToString returns the text as written.
			reader.DateParseHandling = DateParseHandling.None;
			JObject jObject = JObject.Load(reader);
			object result = Create(objectType, jObject, null);
			Populate(jObject, result, result.GetType());
			// Runs after Populate because a guid may be referenced before the node that declares
			// it. References with no matching guid stay unset. Both tables live on this instance,
			// so they carry over between reads.
			foreach (BindingObject item in _bindingObjects.Where((BindingObject x) => _guidTable.ContainsKey(x.targetGuid)))
			{
				item.sourceProperty.SetValue(item.sourceObject, _guidTable[item.targetGuid]);
			}
			return result;
		}

		public object CreateTypeProperty(KeyValuePair<string, JToken> pair, IFrameworkItem parent)
		{
			// Value holds the JS-encoded string form (compact JSON text for an object or array), and
			// RawData keeps the original token.
			return new TypeProperty(parent)
			{
				Name = pair.Key,
				Value = JsonEncoding.EncodeJSString(pair.Value is JContainer ? pair.Value.ToString(Formatting.None) : pair.Value.ToObject<string>()),
				RawData = pair.Value
			};
		}

		/// <summary>
		/// Builds at most two levels. An object member becomes a nested property whose own members
		/// are all added as plain type properties. A child that is not an object yields an empty
		/// nested property.
		/// </summary>
		public object CreateNestedTypeProperty(string name, JToken child, IFrameworkItem parent)
		{
			NestedTypeProperty nestedTypeProperty = new NestedTypeProperty(parent);
			if (!string.IsNullOrEmpty(name))
			{
				nestedTypeProperty.Name = name;
			}
			if (child is JObject jObject)
			{
				foreach (KeyValuePair<string, JToken> item in jObject)
				{
					if (item.Value is JObject subObject)
					{
						NestedTypeProperty nestedTypeProperty2 = new NestedTypeProperty(nestedTypeProperty);
						nestedTypeProperty2.Name = item.Key;
						foreach (KeyValuePair<string, JToken> subItem in subObject)
						{
							nestedTypeProperty2.Properties.Add(CreateTypeProperty(subItem, nestedTypeProperty2) as TypeProperty);
						}
						nestedTypeProperty.Properties.Add(nestedTypeProperty2);
					}
					else
					{
						nestedTypeProperty.Properties.Add(CreateTypeProperty(item, nestedTypeProperty) as TypeProperty);
					}
				}
			}
			return nestedTypeProperty;
		}

		public void Populate(JObject jObject, object obj, Type type)
		{
			if (type == typeof(TypeProperties))
			{
				foreach (KeyValuePair<string, JToken> item in jObject)
				{
					JToken jToken = item.Value;
					string name = item.Key;
					// Members go into the object's "Properties" list through reflection. If that
					// is not an IList, the member is dropped.
					if (!(obj.GetType().GetProperty("Properties").GetValue(obj) is IList list))
					{
						continue;
					}
					// Empty strings and the text "[]" are skipped, and so are empty objects and
					// arrays, since neither branch below matches them.
					if (!(jToken is JObject) && !(jToken is JArray) && !string.IsNullOrEmpty(jToken.ToString()) && jToken.ToString().Trim() != "[]")
					{
						list.Add(CreateTypeProperty(item, obj as IFrameworkItem));
					}
					else if (jToken is JObject jObject2 && jObject2.Children().Any())
					{
						list.Add(CreateNestedTypeProperty(name, jToken, obj as IFrameworkItem));
					}
					else if (jToken is JArray jArray && jArray.Children().Any())
					{
						TypePropertyList typePropertyList = new TypePropertyList(obj as IFrameworkItem)
						{
							Name = item.Key
						};
						JArray jArray2 = jToken as JArray;
						list.Add(typePropertyList);
						foreach (JToken item2 in jArray2)
						{
							if (item2.Type != JTokenType.Object)
							{
								// Array elements have no key, so scalar items get an empty name.
								typePropertyList.Properties.Add(CreateTypeProperty(new KeyValuePair<string, JToken>("", item2), typePropertyList) as TypeProperty);
							}
							else
							{
								typePropertyList.Properties.Add(CreateNestedTypeProperty("", item2, typePropertyList) as NestedTypeProperty);
							}
						}
					}
				}
				return;
			}
			foreach (KeyValuePair<string, JToken> item3 in jObject)
			{
				JToken jToken2 = item3.Value;
				// The first character is upper-cased to match property names. An empty key throws
				// here.
				string text = char.ToUpper(item3.Key[0]) + item3.Key.Substring(1);
				System.Reflection.PropertyInfo property = type.GetProperty(text, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase);
				if (text == "Guid")
				{
					// A "Guid" member is not set as a property. It registers the object for later
					// reference binding, and a repeated guid throws from Dictionary.Add.
					_guidTable.Add(jToken2.ToString(), obj as AstNode);
				}
				else
				{
					if (!(property != null))
					{
						continue;
					}
					// The explicit-set flag is raised even when the value below turns out empty
					// and is skipped.
					if (type.GetProperty("Is" + property.Name + "ExplicitlySet") is System.Reflection.PropertyInfo pr)
					{
						pr.SetValue(obj, true);
					}
					if (!(jToken2 is JObject) && !(jToken2 is JArray) && !string.IsNullOrEmpty(jToken2.ToString()) && jToken2.ToString().Trim() != "[]")
					{
						// A scalar on a node-typed property is a guid reference. It is bound in
						// ReadJson once all guids are known.
						if (_astNode.IsAssignableFrom(property.PropertyType))
						{
							_bindingObjects.Add(new BindingObject
							{
								sourceProperty = property,
								sourceObject = obj as AstNode,
								targetGuid = jToken2.ToString()
							});
						}
						else if (text != "ScopedName")
						{
							if (property.PropertyType.IsEnum)
							{
								// Only the part after the last dot is parsed, so "Kind.Value" and
								// "Value" both give Value. Enum.Parse is case-sensitive and throws
								// on unknown names.
								property.SetValue(obj, Enum.Parse(property.PropertyType, jToken2.ToString().Split(new char[1] { '.' }).Last()));
							}
							else
							{
								property.SetValue(obj, jToken2.ToObject(property.PropertyType));
							}
						}
					}
					if (jToken2 is JObject)
					{
						// The child is created with obj as parent and assigned before its own
						// members are populated.
						object obj2 = Create(property.PropertyType, jToken2 as JObject, obj);
						obj.GetType().GetProperty(text, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase).SetValue(obj, obj2);
						Populate(jToken2 as JObject, obj2, obj2.GetType());
					}
					if (!(jToken2 is JArray))
					{
						continue;
					}
					if (!(property.GetValue(obj, null) is IList list2) || !property.PropertyType.GenericTypeArguments.Any())
					{
						// An array on a string property is joined with no separator, so ["a","b"]
						// becomes "ab".
						if (property.PropertyType == typeof(string))
						{
							string value = string.Join("", jToken2.Children());
							property.SetValue(obj, value);
						}
						continue;
					}
					// Items are appended to the list the property already holds. Node-typed items
					// recurse, and the others use ToObject.
					foreach (JToken jtok in (IEnumerable<JToken>)jToken2)
					{
						Type type2 = property.PropertyType.GenericTypeArguments.First();
						if (_astNode.IsAssignableFrom(type2))
						{
							object obj3 = Create(type2, jtok as JObject, obj);
							list2.Add(obj3);
							Populate(jtok as JObject, obj3, obj3.GetType());
						}
						else
						{
							list2.Add(jtok.ToObject(type2));
						}
					}
				}
			}
		}

		public override bool CanConvert(Type objectType)
		{
			return _astNode.IsAssignableFrom(objectType);
		}

		public override bool CanWrite => false;

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
