/*
 * Builds the ARM resources for a function app and returns them as generic ARM resources. These are
 * a StorageV2 storage account named from uniqueString and a function app with a system-assigned
 * identity. The app's AzureWebJobsStorage setting is a connection string that ARM assembles at
 * deployment from the account's first key. When a key is given, a host function key named
 * DataFactory is added. Each resource carries its own dependsOn, so the site waits for the account
 * and the key waits for the site.
 */
using System.Collections.Generic;
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Newtonsoft.Json.Linq;

namespace Ixvatro.Biml.AdfEmitter.ArmTemplate
{
	/// <summary>
	/// The function app that the Azure Function linked services call, with its storage account
	/// and, when a key is given, the host key that the factory calls it with.
	/// </summary>
	internal static class BimlFlexAzureFunctionBridgeEmitter
	{
		public static List<GenericArmResource> GetGenericArmResources(Context context, string bridgeName, string bridgeKey, string uniqueString)
		{
			// The name has to meet the storage account naming rules of 3 to 24 lowercase letters
			// and digits, so uniqueString must stay within them.
			var storageAccountName = "storage" + uniqueString;
			// Trimming the brackets later turns this expression into "resourceId(...)", so it can
			// sit inside the listKeys call of the connection string.
			var storageAccountId = "[resourceId('Microsoft.Storage/storageAccounts', '" + storageAccountName + "')]";
			var siteId = "[resourceId('Microsoft.Web/sites', '" + bridgeName + "')]";
			var resources = new List<GenericArmResource>
			{
				new GenericArmResource(storageAccountName, "Microsoft.Storage/storageAccounts", "2019-06-01", new JObject
				{
					["location"] = "[resourceGroup().location]",
					["kind"] = "StorageV2",
					["sku"] = new JObject { ["name"] = "Standard_LRS" }
				}),
				new GenericArmResource(bridgeName, "Microsoft.Web/sites", "2019-08-01", new JObject
				{
					["location"] = "[resourceGroup().location]",
					["kind"] = "functionapp",
					["identity"] = new JObject { ["type"] = "SystemAssigned" },
					["properties"] = new JObject
					{
						["siteConfig"] = new JObject
						{
							["appSettings"] = new JArray(new JObject
							{
								["name"] = "AzureWebJobsStorage",
								["value"] = "[concat('DefaultEndpointsProtocol=https;AccountName=" + storageAccountName + ";AccountKey=', listKeys(" + storageAccountId.Trim('[', ']') + ", '2019-06-01').keys[0].value)]"
							})
						}
					}
				}, storageAccountId)
			};

			// A null or empty key leaves only the two resources.
			if (!string.IsNullOrEmpty(bridgeKey))
			{
				// "bridgeName/default/DataFactory" addresses the function key DataFactory under
				// the site's default host.
				resources.Add(new GenericArmResource(bridgeName + "/default/DataFactory", "Microsoft.Web/sites/host/functionKeys", "2019-08-01", new JObject
				{
					["properties"] = new JObject { ["name"] = "DataFactory", ["value"] = bridgeKey }
				}, siteId));
			}

			return resources;
		}
	}
}
