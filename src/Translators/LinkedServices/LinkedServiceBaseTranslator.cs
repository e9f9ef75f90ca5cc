/*
 * Turns a linked service node into a LinkedService resource. Each Key Vault secret is written into
 * typeProperties as an AzureKeyVaultSecret that points at its store linked service. connectVia is
 * added when an integration runtime is set. The store and runtime names go into references, so
 * dependsOn covers them.
 */
namespace Ixvatro.Biml.AdfEmitter.Translators.LinkedServices
{
	using System.Collections.Generic;
	using Biml.AdfEmitter.IR;
	using Biml.AdfEmitter.Model;
	using Ixvatro.Languages.Biml.DataFactory;

	internal static class LinkedServiceBaseTranslator
	{
		/// <summary>
		/// Each Key Vault secret fills its typeProperties member and is registered with the manager.
		/// </summary>
		public static LinkedService Translate(Context context, AstAdfLinkedServiceNode linkedServiceNode)
		{
			var references = new List<string>();
			var secrets = new List<string>();
			foreach (var secretNode in linkedServiceNode.KeyVaultSecrets)
			{
				context.DataFactoryManager.RegisterKeyVaultSecret(secretNode);
				// Example: PropertyName "password", store "kv" and Name "dbpw" give "password":
				// {"type": "AzureKeyVaultSecret", "store": {"referenceName": "kv", "type":
				// "LinkedServiceReference"}, "secretName": "dbpw"}.
				secrets.Add("\"" + JsonEncoding.EncodeJSString(secretNode.PropertyName) + "\": {\"type\": \"AzureKeyVaultSecret\", \"store\": " + secretNode.Store.GetReference("LinkedServiceReference", references)
					+ ", \"secretName\": \"" + JsonEncoding.EncodeJSString(secretNode.Name) + "\"}");
			}

			var connectVia = linkedServiceNode.ConnectVia == null ? null : "\"connectVia\": " + linkedServiceNode.ConnectVia.GetReference("IntegrationRuntimeReference", references);
			return new LinkedService(linkedServiceNode.Name, linkedServiceNode.GetTypeMembers(secrets, connectVia), references);
		}
	}
}
