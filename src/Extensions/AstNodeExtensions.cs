using System;
using System.Linq;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.AdfEmitter.Extensions
{
	internal static class AstNodeExtensions
	{
		/// <summary>
		/// The text of the node's annotation with the given tag. A missing tag gives null, or throws
		/// when it is required.
		/// </summary>
		public static string GetTag(this AstNode node, string tag, bool required = true)
		{
			var annotation = node.Annotations.FirstOrDefault(a => a.Tag == tag);
			if (annotation == null && required)
			{
				throw new InvalidOperationException($"The tag '{tag}' is required on '{node.Name}'.");
			}

			return annotation?.Text;
		}
	}
}
