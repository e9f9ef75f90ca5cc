/*
 * Wraps a dataflow node as a Dataflow resource with only its type and typeProperties and no
 * references.
 */
namespace Ixvatro.Biml.AdfEmitter.Translators.Dataflow
{
	using System;
	using Biml.AdfEmitter.IR;
	using Biml.AdfEmitter.Model;
	using Ixvatro.Languages.Biml.DataFactory;

	internal static class DataflowBaseTranslator
	{
		public static Dataflow Translate(Context context, AstAdfDataflowNode dataflowNode)
		{
			return new Dataflow(dataflowNode.Name, dataflowNode.GetTypeMembers(Array.Empty<string>()), Array.Empty<string>());
		}
	}
}
