/*
 * Turns an integration runtime node into an IntegrationRuntime resource with only its type and
 * typeProperties and no references.
 */
namespace Ixvatro.Biml.AdfEmitter.Translators.IntegrationRuntimes
{
	using System;
	using Biml.AdfEmitter.IR;
	using Biml.AdfEmitter.Model;
	using Ixvatro.Languages.Biml.DataFactory;

	internal static class IntegrationRuntimeBaseTranslator
	{
		public static IntegrationRuntime Translate(Context context, AstAdfIntegrationRuntimeNode integrationRuntimeNode)
		{
			return new IntegrationRuntime(integrationRuntimeNode.Name, integrationRuntimeNode.GetTypeMembers(Array.Empty<string>()), Array.Empty<string>());
		}
	}
}
