/*
 * Holds a non-factory ARM resource as a name, type, apiVersion, extra members and a dependsOn
 * list, and writes them as member text for GetResource. Unlike DataFactoryResource, it ignores
 * plainName and takes its apiVersion from the constructor.
 */
using System.Collections.Generic;
using System.Text;
using Ixvatro.Biml.AdfEmitter.IR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixvatro.Biml.AdfEmitter.Model
{
	/// <summary>
	/// Any ARM resource other than the data-factory ones. Its name is always written as it is.
	/// </summary>
	internal class GenericArmResource
	{
		private readonly string _type;

		private readonly string _apiVersion;

		private readonly JObject _members;

		private readonly IEnumerable<string> _dependsOn;

		public GenericArmResource(string name, string type, string apiVersion, JObject members, params IEnumerable<string> dependsOn)
		{
			Name = JsonEncoding.EncodeJSString(name);
			_type = type;
			_apiVersion = apiVersion;
			_members = members;
			_dependsOn = dependsOn;
		}

		public string Name { get; private set; }

		public void GetJson(StringBuilder sb, Context context, ref bool emitEncryption, bool armTemplate, bool linkedTemplate, bool plainName)
		{
			sb.Append("\"name\": \"" + Name + "\", \"type\": \"" + _type + "\", \"apiVersion\": \"" + _apiVersion + "\"");
			foreach (var member in _members.Properties())
			{
				// Each extra member is copied in compact form after the fixed ones.
				sb.Append(", " + member.ToString(Formatting.None));
			}
			// dependsOn is left out of linked templates and non-ARM output. An empty list gives
			// "dependsOn": [].
			if (armTemplate && !linkedTemplate)
			{
				sb.Append(", \"dependsOn\": " + new JArray(_dependsOn).ToString(Formatting.None));
			}
		}
	}
}
