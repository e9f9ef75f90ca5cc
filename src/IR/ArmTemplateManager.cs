/*
 * Assembles ARM deployment JSON from resources gathered elsewhere. The single template holds the
 * factory, the generic ARM resources, Key Vault secrets and every data-factory resource, each with
 * its dependsOn. The multipart output gives one template per non-empty kind plus a master that
 * links them in sequence. Each resource writes its own member text through a GetJson method, which
 * GetResource wraps and parses. Registered parameters appear in every template and parameter file.
 * Secrets appear only when the DataFactoryManager's EmitBimlFlexAutogeneratedKeyVault flag is on.
 */
using Ixvatro.Biml.AdfEmitter.Extensions;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Languages.Biml.DataFactory;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixvatro.Biml.AdfEmitter.IR
{
	/// <summary>
	/// Builds the ARM templates and parameter files from the resources that DataFactoryManager
	/// collects. Every template declares the same parameters.
	/// </summary>
	internal class ArmTemplateManager
	{
		private readonly string _uniqueString;

		private readonly AstAdfDataFactoryNode _dataFactoryNode;

		private readonly List<IntegrationRuntime> _integrationRuntimes;

		private readonly List<LinkedService> _linkedServices;

		private readonly List<Dataset> _datasets;

		private readonly List<Dataflow> _dataflows;

		private readonly List<Pipeline> _pipelines;

		private readonly List<Trigger> _triggers;

		private readonly List<GenericArmResource> _genericArmResources;

		private readonly HashSet<string> _keyVaultSecretNames;

		/// <summary>
		/// Keyed "prefix_name"; registering a key again replaces its default. Every emit reads this
		/// dictionary, so registration must finish before the first Emit call.
		/// </summary>
		private readonly Dictionary<string, JToken> _parameters = new Dictionary<string, JToken>();

		public ArmTemplateManager(string uniqueString, AstAdfDataFactoryNode dataFactoryNode, List<IntegrationRuntime> integrationRuntimes,
			List<LinkedService> linkedServices, List<Dataset> datasets, List<Dataflow> dataflows, List<Pipeline> pipelines, List<Trigger> triggers,
			List<GenericArmResource> genericArmResources, HashSet<string> keyVaultSecretNames)
		{
			_uniqueString = uniqueString;
			_dataFactoryNode = dataFactoryNode;
			_integrationRuntimes = integrationRuntimes;
			_linkedServices = linkedServices;
			_datasets = datasets;
			_dataflows = dataflows;
			_pipelines = pipelines;
			_triggers = triggers;
			_genericArmResources = genericArmResources;
			_keyVaultSecretNames = keyVaultSecretNames;
		}

		/// <summary>
		/// Adds the template parameter "prefix_name". Value is raw JSON text: it is the default, and
		/// its JSON kind gives the parameter's type.
		/// </summary>
		public void RegisterParameter(string prefix, string name, string value)
		{
			// Example: value "5" declares an int with default 5, and "\"eu\"" declares a string.
			// Unquoted text such as eu is not JSON, so JToken.Parse throws.
			_parameters[prefix + "_" + name] = JToken.Parse(value);
		}

		public string EmitSingleArmTemplateFileContents(Context context)
		{
			// Everything deploys in one template, so each data-factory resource gets its
			// factory-qualified name and its dependsOn. The order is factory resources, then
			// integration runtimes, linked services, datasets, dataflows, pipelines and triggers.
			var resources = GetFactoryResources(context)
				.Concat(GetDataFactoryResources().SelectMany(kind => kind).Select(resource => GetResource(resource.GetJson, context, false, false)));
			return GetTemplate(context, resources, false).ToString();
		}

		public string EmitArmParameterFileContents(Context context, bool master)
		{
			var parameters = new JObject();
			// With master true the list also holds containerUri and containerSasToken, matching
			// the master template.
			foreach (var parameter in GetParameters(context, master).Properties())
			{
				// Parameters without a default, such as the secret and container ones, get an
				// empty string as their value.
				parameters[parameter.Name] = new JObject { ["value"] = parameter.Value["defaultValue"] ?? "" };
			}

			return new JObject
			{
				["$schema"] = "https://schema.management.azure.com/schemas/2019-04-01/deploymentParameters.json#",
				["contentVersion"] = "1.0.0.0",
				["parameters"] = parameters
			}.ToString();
		}

		/// <summary>
		/// ArmTemplate_0.json holds the factory and the other ARM resources, then each kind of
		/// data-factory resource gets its own part. The master template deploys the parts in that
		/// order, so the parts need no dependsOn.
		/// </summary>
		public List<(string Filename, string Content)> EmitMultipartArmTemplateFileContents(Context context)
		{
			// Part 0 is the factory resources, even when no other resources exist.
			var parts = new List<IEnumerable<JObject>> { GetFactoryResources(context) };
			// A kind with no resources gets no part, so part numbers count only the non-empty
			// kinds. With only linked services, datasets and pipelines, those become parts 1, 2
			// and 3. These resources leave out dependsOn (linkedTemplate true) but keep the
			// qualified name.
			parts.AddRange(GetDataFactoryResources().Where(kind => kind.Any()).Select(kind => kind.Select(resource => GetResource(resource.GetJson, context, true, false))));

			var files = parts.Select((resources, i) => (Filename: "ArmTemplate_" + i + ".json", Content: GetTemplate(context, resources, false).ToString())).ToList();
			// Deployment i depends on deployment i - 1, which chains the parts in list order. Each
			// link passes every part parameter through as [parameters('name')]; this works because
			// the master declares the same parameters plus the container ones.
			var deployments = files.Select((file, i) => new JObject
			{
				["name"] = GetDeploymentName(i),
				["type"] = "Microsoft.Resources/deployments",
				["apiVersion"] = "2019-10-01",
				["dependsOn"] = i == 0 ? new JArray() : new JArray("[resourceId('Microsoft.Resources/deployments', '" + GetDeploymentName(i - 1) + "')]"),
				["properties"] = new JObject
				{
					["mode"] = "Incremental",
					["templateLink"] = new JObject
					{
						["uri"] = "[concat(parameters('containerUri'), '/" + file.Filename + "', parameters('containerSasToken'))]",
						["contentVersion"] = "1.0.0.0"
					},
					["parameters"] = new JObject(GetParameters(context, false).Properties().Select(p => new JProperty(p.Name, new JObject { ["value"] = "[parameters('" + p.Name + "')]" })))
				}
			});
			// The master is added after the deployments are built from the part files, so it links
			// only the parts.
			files.Add((Filename: "ArmTemplate_master.json", Content: GetTemplate(context, deployments, true).ToString()));
			return files;
		}

		private string GetDeploymentName(int part)
		{
			// Example: factory "df", part 2 and unique string "a1b2" give "df_ArmTemplate_2_a1b2".
			// The dependsOn entries resolve only because GetDeploymentName(i - 1) yields this same
			// form.
			return _dataFactoryNode.Name + "_ArmTemplate_" + part + "_" + _uniqueString;
		}

		private IEnumerable<DataFactoryResource>[] GetDataFactoryResources()
		{
			// This order decides the resource order in the single template and the part order that
			// the master's chain deploys in sequence.
			return new IEnumerable<DataFactoryResource>[] { _integrationRuntimes, _linkedServices, _datasets, _dataflows, _pipelines, _triggers };
		}

		private IEnumerable<string> GetSecretNames(Context context)
		{
			// With the flag off, no secret parameters, parameter values or secret resources are
			// written.
			return context.DataFactoryManager.EmitBimlFlexAutogeneratedKeyVault ? _keyVaultSecretNames : Enumerable.Empty<string>();
		}

		private JObject GetTemplate(Context context, IEnumerable<JObject> resources, bool master)
		{
			// factoryId is the variable that DataFactoryResource builds its dependsOn entries
			// from.
			return new JObject
			{
				["$schema"] = "https://schema.management.azure.com/schemas/2019-04-01/deploymentTemplate.json#",
				["contentVersion"] = "1.0.0.0",
				["parameters"] = GetParameters(context, master),
				["variables"] = new JObject { ["factoryId"] = "[concat('Microsoft.DataFactory/factories/', parameters('factoryName'))]" },
				["resources"] = new JArray(resources)
			};
		}

		/// <summary>
		/// factoryName, the registered parameters, one securestring per emitted secret and, for the
		/// master template, the container that holds the linked templates.
		/// </summary>
		private JObject GetParameters(Context context, bool master)
		{
			// factoryName comes first and defaults to the factory node's name.
			var parameters = new JObject { ["factoryName"] = new JObject { ["type"] = "string", ["defaultValue"] = _dataFactoryNode.Name } };
			foreach (var parameter in _parameters)
			{
				// The registered JSON is the default, and GetArmType derives the type from it.
				parameters[parameter.Key] = new JObject { ["type"] = GetArmType(parameter.Value), ["defaultValue"] = parameter.Value };
			}
			foreach (var secretName in GetSecretNames(context))
			{
				// This parameter has no default, so its value has to come from the parameter file
				// or the deployment.
				parameters["KeyVaultSecret_" + secretName] = new JObject { ["type"] = "securestring" };
			}
			if (master)
			{
				parameters["containerUri"] = new JObject { ["type"] = "string" };
				parameters["containerSasToken"] = new JObject { ["type"] = "securestring" };
			}

			return parameters;
		}

		private static string GetArmType(JToken value)
		{
			// Integer, Boolean, Array and Object map to ARM types. Every other kind, e.g. a float
			// or a string, is declared "string".
			switch (value.Type)
			{
				case JTokenType.Integer:
					return "int";
				case JTokenType.Boolean:
					return "bool";
				case JTokenType.Array:
					return "array";
				case JTokenType.Object:
					return "object";
				default:
					return "string";
			}
		}

		/// <summary>
		/// The factory, the other ARM resources and the secrets of the autogenerated Key Vault.
		/// </summary>
		private IEnumerable<JObject> GetFactoryResources(Context context)
		{
			var globalParameters = new JObject();
			foreach (var globalParameter in _dataFactoryNode.GlobalParameters)
			{
				// Each global parameter reads its value from "default_properties_NAME_value".
				// GetParameters declares that parameter only if
				// RegisterParameter("default_properties", NAME + "_value", ...) was called. The
				// lowercased enum name gives the type, e.g. Bool gives "bool".
				globalParameters[globalParameter.Name] = new JObject
				{
					["type"] = globalParameter.DataType.ToString().ToLowerInvariant(),
					["value"] = "[parameters('default_properties_" + globalParameter.Name + "_value')]"
				};
			}

			// A blank or whitespace Location falls back to "eastus2".
			var factory = new JObject
			{
				["name"] = "[parameters('factoryName')]",
				["type"] = "Microsoft.DataFactory/factories",
				["apiVersion"] = context.VersionResource.GetString("ApiVersion"),
				["location"] = String.IsNullOrWhiteSpace(_dataFactoryNode.Location) ? "eastus2" : _dataFactoryNode.Location,
				["identity"] = new JObject { ["type"] = "SystemAssigned" },
				["properties"] = new JObject { ["globalParameters"] = globalParameters }
			};

			// When the flag is on and the factory has no AzureKeyVault tag, GetTag throws.
			var keyVaultName = context.DataFactoryManager.EmitBimlFlexAutogeneratedKeyVault ? _dataFactoryNode.GetTag("AzureKeyVault") : null;
			// Each secret is named "vault/secret", takes its value from its KeyVaultSecret_
			// parameter and depends on the vault's resourceId.
			var secrets = GetSecretNames(context).Select(secretName => new JObject
			{
				["name"] = keyVaultName + "/" + secretName,
				["type"] = "Microsoft.KeyVault/vaults/secrets",
				["apiVersion"] = "2019-09-01",
				["dependsOn"] = new JArray("[resourceId('Microsoft.KeyVault/vaults', '" + keyVaultName + "')]"),
				["properties"] = new JObject { ["value"] = "[parameters('KeyVaultSecret_" + secretName + "')]" }
			});

			// Generic resources keep their own names (plainName true) and keep their dependsOn
			// even in part 0, since linkedTemplate is false.
			return new[] { factory }.Concat(_genericArmResources.Select(resource => GetResource(resource.GetJson, context, false, true))).Concat(secrets).ToList();
		}

		/// <summary>
		/// Matches the GetJson methods of DataFactoryResource and GenericArmResource, so either can
		/// be passed as a method group.
		/// </summary>
		private delegate void GetJson(StringBuilder sb, Context context, ref bool emitEncryption, bool armTemplate, bool linkedTemplate, bool plainName);

		private static JObject GetResource(GetJson getJson, Context context, bool linkedTemplate, bool plainName)
		{
			var sb = new StringBuilder();
			var emitEncryption = false;
			getJson(sb, context, ref emitEncryption, true, linkedTemplate, plainName);
			// GetJson writes members without the outer braces, so they are added here before
			// parsing. Member text that is not valid JSON makes JObject.Parse throw.
			return JObject.Parse("{" + sb + "}");
		}
	}
}
