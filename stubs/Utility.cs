// Stand-in for the compiler host's utility library: the attribute, flag and JSON helper this project calls.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Ixvatro.Utility.ComponentModel
{
	public class PhaseFriendlyNameAttribute : Attribute
	{
		public PhaseFriendlyNameAttribute(string friendlyName)
		{
		}
	}

	public class VulcanNotifyPropertyChanged
	{
		public static bool OverrideReadOnlyFrameworkItems { get; set; }
	}
}

namespace Ixvatro.Utility.Json
{
	public static class JsonHelpers
	{
		// Canonical form: every object's properties in name order, recursively.
		public static JToken NormalizeToken(JToken token)
		{
			switch (token)
			{
				case JObject jObject:
					return new JObject(jObject.Properties().OrderBy(p => p.Name, StringComparer.Ordinal).Select(p => new JProperty(p.Name, NormalizeToken(p.Value))));
				case JArray jArray:
					return new JArray(jArray.Select(NormalizeToken));
				default:
					return token;
			}
		}
	}
}
