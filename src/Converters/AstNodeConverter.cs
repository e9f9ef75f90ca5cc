/*
 * Builds a tree of AST node objects from JSON by reflection; writing back to JSON is not
 * supported. ReadJson loads the whole JSON object and Create picks the concrete type. Populate
 * then walks the members recursively and copies each one onto the matching property. Members that
 * point to another node by a GUID string are queued as bindings and set only after the whole tree
 * is built, using a table of nodes keyed by their "guid" member. Loose key/value data under a
 * TypeProperties object becomes TypeProperty, NestedTypeProperty and TypePropertyList items. The
 * GUID table and binding list belong to the converter instance and are not cleared between
 * ReadJson calls.
 */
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
	public class AstNodeConverter : JsonConverter
	{
		private readonly bool _useCamelCasing;

		private readonly string _typeNameOverride;

		private readonly System.Reflection.Assembly _typesAssembly;

		private readonly Type _astNode;

		private readonly IEnumerable<Type> _knownTypes;

		private readonly Dictionary<string, object> _guidTable;

		private readonly List<BindingObject> _bindingObjects;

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
		/// Skips enums, interfaces and open generic definitions. With publicOnly, a non-public type
		/// is kept only if it is nested and not private, so a nested internal type stays but a
		/// top-level internal one is dropped.
		/// </summary>
		private static IEnumerable<Type> GetTypes(System.Reflection.Assembly assembly, bool publicOnly = true)
		{
			List<Type> returnTypes = new List<Type>();
			foreach (Type type in assembly.GetTypes())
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
		/// The type-name member is matched against the simple Name of the known types and the first
		/// match wins; First throws if nothing matches. The chosen type needs a constructor taking
		/// the parent, which is null for the root.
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
			// Date-like strings stay as text, so later ToString and ToObject calls see the value
			// exactly as written.
			reader.DateParseHandling = DateParseHandling.None;
			JObject jObject = JObject.Load(reader);
			object result = Create(objectType, jObject, null);
			Populate(jObject, result, result.GetType());
			// Bindings run after population so forward references work. For example, "connection":
			// "abc" on one node resolves to a node with "guid": "abc" that appears later. A
			// binding whose GUID was never registered leaves its property unset.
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
		/// Handles only two levels of objects. Objects directly under child become sub-properties,
		/// and anything deeper is stored as compact JSON text through CreateTypeProperty. A
		/// non-object child gives an empty NestedTypeProperty, and an empty name leaves Name unset.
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
						NestedTypeProperty subProperty = new NestedTypeProperty(nestedTypeProperty);
						subProperty.Name = item.Key;
						foreach (KeyValuePair<string, JToken> subItem in subObject)
						{
							subProperty.Properties.Add(CreateTypeProperty(subItem, subProperty) as TypeProperty);
						}
						nestedTypeProperty.Properties.Add(subProperty);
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
					// Properties is read by reflection for every member; if it is not an IList,
					// the member is skipped.
					if (!(obj.GetType().GetProperty("Properties").GetValue(obj) is IList list))
					{
						continue;
					}
					// Non-empty scalars become flat TypeProperty items. Empty strings, empty
					// objects and empty arrays add nothing.
					if (!(jToken is JObject) && !(jToken is JArray) && !string.IsNullOrEmpty(jToken.ToString()) && jToken.ToString().Trim() != "[]")
					{
						list.Add(CreateTypeProperty(item, obj as IFrameworkItem));
					}
					else if (jToken is JObject childObject && childObject.Children().Any())
					{
						list.Add(CreateNestedTypeProperty(name, jToken, obj as IFrameworkItem));
					}
					else if (jToken is JArray jArray && jArray.Children().Any())
					{
						TypePropertyList typePropertyList = new TypePropertyList(obj as IFrameworkItem)
						{
							Name = item.Key
						};
						list.Add(typePropertyList);
						foreach (JToken element in jArray)
						{
							// Array elements get an empty key. Scalars become TypeProperty items
							// and objects become NestedTypeProperty items.
							if (element.Type != JTokenType.Object)
							{
								typePropertyList.Properties.Add(CreateTypeProperty(new KeyValuePair<string, JToken>("", element), typePropertyList) as TypeProperty);
							}
							else
							{
								typePropertyList.Properties.Add(CreateNestedTypeProperty("", element, typePropertyList) as NestedTypeProperty);
							}
						}
					}
				}
				return;
			}
			foreach (KeyValuePair<string, JToken> member in jObject)
			{
				JToken token = member.Value;
				// Upper-cases the first letter, for example "linkedService" to "LinkedService";
				// the lookup also ignores case.
				string propertyName = char.ToUpper(member.Key[0]) + member.Key.Substring(1);
				System.Reflection.PropertyInfo property = type.GetProperty(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase);
				// The guid member is not copied to a property. It registers obj under that string,
				// and a repeated GUID makes Dictionary.Add throw.
				if (propertyName == "Guid")
				{
					_guidTable.Add(token.ToString(), obj as AstNode);
				}
				else
				{
					if (property == null)
					{
						continue;
					}
					// The IsXExplicitlySet flag is set whenever the member is present, even if the
					// value is later skipped, for example an empty string.
					if (type.GetProperty("Is" + property.Name + "ExplicitlySet") is System.Reflection.PropertyInfo explicitlySetProperty)
					{
						explicitlySetProperty.SetValue(obj, true);
					}
					if (!(token is JObject) && !(token is JArray) && !string.IsNullOrEmpty(token.ToString()) && token.ToString().Trim() != "[]")
					{
						// A scalar on a node-typed property is treated as a GUID reference and
						// resolved in ReadJson.
						if (_astNode.IsAssignableFrom(property.PropertyType))
						{
							_bindingObjects.Add(new BindingObject
							{
								sourceProperty = property,
								sourceObject = obj as AstNode,
								targetGuid = token.ToString()
							});
						}
						else if (propertyName != "ScopedName")
						{
							if (property.PropertyType.IsEnum)
							{
								// Only the text after the last dot is parsed, so "Kind.Value"
								// gives "Value"; Enum.Parse throws on a name it does not know.
								property.SetValue(obj, Enum.Parse(property.PropertyType, token.ToString().Split('.').Last()));
							}
							else
							{
								property.SetValue(obj, token.ToObject(property.PropertyType));
							}
						}
					}
					if (token is JObject tokenObject)
					{
						// The child is created with obj as its parent and assigned before it is
						// populated.
						object child = Create(property.PropertyType, tokenObject, obj);
						property.SetValue(obj, child);
						Populate(tokenObject, child, child.GetType());
					}
					if (!(token is JArray))
					{
						continue;
					}
					// Arrays are added into the list the object already holds. If there is no
					// generic list, a string property gets its children joined with no separator,
					// and any other property is left alone.
					if (!(property.GetValue(obj, null) is IList itemList) || !property.PropertyType.GenericTypeArguments.Any())
					{
						if (property.PropertyType == typeof(string))
						{
							property.SetValue(obj, string.Join("", token.Children()));
						}
						continue;
					}
					foreach (JToken jtok in token)
					{
						// The element type comes from the first generic argument. Node elements
						// are created with obj as parent and populated recursively, and other
						// elements are converted directly.
						Type itemType = property.PropertyType.GenericTypeArguments.First();
						if (_astNode.IsAssignableFrom(itemType))
						{
							object listItem = Create(itemType, jtok as JObject, obj);
							itemList.Add(listItem);
							Populate(jtok as JObject, listItem, listItem.GetType());
						}
						else
						{
							itemList.Add(jtok.ToObject(itemType));
						}
					}
				}
			}
		}

		public override bool CanConvert(Type objectType)
		{
			return _astNode.IsAssignableFrom(objectType);
		}

		/// <summary>
		/// Returning false makes the serializer use its default writing, so WriteJson is not
		/// called.
		/// </summary>
		public override bool CanWrite => false;

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
