using System.Reflection;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.AdfEmitter.Converters
{
	/// <summary>
	/// A node property that refers to another node by guid, set once the whole tree has been read.
	/// </summary>
	internal class BindingObject
	{
		public PropertyInfo sourceProperty;

		public AstNode sourceObject;

		public string targetGuid;
	}
}
