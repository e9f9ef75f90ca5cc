using Newtonsoft.Json;

namespace Ixvatro.Biml.AdfEmitter.Model
{
	internal static class JsonEncoding
	{
		/// <summary>
		/// Escapes a string for use between JSON quotes. A null string stays null.
		/// </summary>
		public static string EncodeJSString(string value)
		{
			if (value == null)
			{
				return null;
			}

			var quoted = JsonConvert.ToString(value);
			return quoted.Substring(1, quoted.Length - 2);
		}
	}
}
