namespace Ixvatro.Biml.AdfEmitter.Translators
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Biml.AdfEmitter.Model;
	using Flow.FlowFramework.Model;
	using Ixvatro.Languages.Biml;
	using Ixvatro.Languages.Biml.DataFactory;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// Writers shared by the translators. Each returns JSON member text without the outer braces.
	/// </summary>
	internal static class TranslatorExtensions
	{
		public static string GetUniqueString()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 13);
		}

		/// <summary>
		/// Writes a reference to the node by name and adds the referenced resource to references:
		/// "LinkedServiceReference" gives "linkedServices/NAME".
		/// </summary>
		public static string GetReference(this AstNode node, string referenceType, List<string> references)
		{
			var name = JsonEncoding.EncodeJSString(node.Name);
			references.Add(char.ToLowerInvariant(referenceType[0]) + referenceType.Substring(1, referenceType.Length - "Reference".Length - 1) + "s/" + name);
			return "{\"referenceName\": \"" + name + "\", \"type\": \"" + referenceType + "\"}";
		}

		/// <summary>
		/// The node's "type" and "typeProperties", the bag written back with its JSON kinds and
		/// followed by typePropertyMembers, then the other members. Null members are left out.
		/// </summary>
		public static string GetTypeMembers(this AstAdfTypedNode node, IEnumerable<string> typePropertyMembers, params string[] members)
		{
			var bag = node.TypeProperties?.Properties.Select(GetMember) ?? Enumerable.Empty<string>();
			var typeMembers = new[] { "\"type\": \"" + JsonEncoding.EncodeJSString(node.Type) + "\"", "\"typeProperties\": {" + string.Join(", ", bag.Concat(typePropertyMembers)) + "}" };
			return string.Join(", ", typeMembers.Concat(members.Where(m => m != null)));
		}

		private static string GetMember(IFrameworkItem property)
		{
			var name = (property as TypeProperty)?.Name ?? (property as NestedTypeProperty)?.Name ?? ((TypePropertyList)property).Name;
			return "\"" + JsonEncoding.EncodeJSString(name) + "\": " + GetValue(property);
		}

		private static string GetValue(IFrameworkItem property)
		{
			switch (property)
			{
				case TypeProperty typeProperty:
					return typeProperty.RawData.Type == JTokenType.String ? "\"" + typeProperty.Value + "\"" : typeProperty.RawData.ToString(Formatting.None);
				case NestedTypeProperty nestedTypeProperty:
					return "{" + string.Join(", ", nestedTypeProperty.Properties.Select(GetMember)) + "}";
				default:
					return "[" + string.Join(", ", ((TypePropertyList)property).Properties.Select(GetValue)) + "]";
			}
		}
	}
}
