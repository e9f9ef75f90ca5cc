/*
 * Runs as a compiler phase that writes Azure Data Factory output files for each data factory node
 * of a Biml AST under the TargetPath setting, then returns the incoming IR as it was. Execute
 * reads the build mode flags and, for each factory, builds a Context and a DataFactoryManager
 * through EmitDataFactory: once for ARM template output and once more for JSON output.
 * EmitDataFactory translates each kind of child node and registers every result with the manager,
 * adding extra ARM resources and key vault secrets where annotation tags ask for them. A static
 * read-only override flag is set for the whole run and restored afterward.
 */
namespace Ixvatro.Biml.AdfEmitter
{
    using System;
    using System.IO;
    using System.Linq;
    using Biml.AdfEmitter.IR;
    using Biml.AdfEmitter.Model;
    using Biml.AdfEmitter.Translators.Datasets;
    using Biml.AdfEmitter.Translators.Dataflow;
    using Biml.AdfEmitter.Translators.IntegrationRuntimes;
    using Biml.AdfEmitter.Translators.LinkedServices;
    using Biml.AdfEmitter.Translators.Pipelines;
    using Biml.AdfEmitter.Translators.Triggers;
    using Ixvatro.Languages.Biml.DataFactory;
    using Ixvatro.Languages.Biml.Platform;
    using Extensions;
    using Flow.FlowFramework.Engine.IR;
    using Flow.FlowFramework.Engine.Kernel;
    using Ixvatro.Languages.Biml;
    using Utility.ComponentModel;

    [PhaseFriendlyName("AdfEmitterPhase")]
	public class AdfEmitterPhase : BasicPhase
	{
		/// <summary>
		/// Delegates to the full constructor with a null condition.
		/// </summary>
		public AdfEmitterPhase(string workflowUniqueName, RunnableContext runnableContext) : this(workflowUniqueName, runnableContext, null)
		{

		}

		public AdfEmitterPhase(string workflowUniqueName, RunnableContext runnableContext, string condition) : base(workflowUniqueName, runnableContext, condition)
		{

		}

		public override string Name => "AdfEmitterPhase";
		public override Type InputIRType => typeof(AstIR);

		public override IIR Execute(IIR predecessorIR)
		{
			// When the condition fails or the phase is disabled, the input passes through
			// untouched.
			if (!EvaluateCondition(predecessorIR) || IsPhaseDisabled(predecessorIR.CompilerSettings))
			{
				return predecessorIR;
			}

			var projIR = predecessorIR as AstIR;
			// Any other IR type yields null rather than the input.
			if (projIR == null)
				return null;

            // EnableBimlFlex is read with a direct cast, so the setting must be present and hold a
            // bool, whereas AdfBuildMode below falls back to None when absent.
            var includeBimlFlex = (bool)projIR.CompilerSettings["EnableBimlFlex"];
            var astRootNode = (AstRootNode) projIR.RootItem;
			// The previous value is saved so the finally block restores it even if a translator
			// throws.
			var overrideReadOnly = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
			VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;

			try
			{
				foreach (var dataFactory in astRootNode.DataFactories)
				{
					// AdfBuildMode is tested as a bit set. None runs neither branch, so the
					// factory writes nothing. ArmTemplate|Json runs both branches and translates
					// the factory twice.
					var buildModes = projIR.CompilerSettings.ContainsKey("AdfBuildMode") ? (AdfBuildMode) projIR.CompilerSettings["AdfBuildMode"] : AdfBuildMode.None;

					if ((buildModes & AdfBuildMode.ArmTemplate) == AdfBuildMode.ArmTemplate)
					{
						// The only difference from the JSON branch's Context is the fourth
						// argument, true here.
						var context = new Context(RunnableContext, projIR.CompilerSettings["TargetPath"].ToString(),
							AdfVersion.AdfV2, true, includeBimlFlex);

						var dataFactoryManager = EmitDataFactory(context, dataFactory);
						
						// Global parameters are registered after translation, in the
						// "default_properties" group, with a "_value" suffix. For example, a
						// parameter named Env becomes Env_value.
						foreach (var globalParameter in dataFactory.GlobalParameters)
						{
							dataFactoryManager.ArmTemplateManager.RegisterParameter("default_properties", $"{ globalParameter.Name }_value", globalParameter.Value);
						}

						// The single template goes to TargetPath/DataFactories/<factory name>, and
						// the linked templates go to its linkedTemplates subfolder.
						var writePath = Path.Combine(projIR.CompilerSettings["TargetPath"].ToString(), "DataFactories", dataFactory.Name);
						dataFactoryManager.WriteArmTemplate(context, writePath);

						var linkedTemplatesPath = Path.Combine(projIR.CompilerSettings["TargetPath"].ToString(), "DataFactories", dataFactory.Name, "linkedTemplates");
						dataFactoryManager.WriteMultipartArmTemplate(context, linkedTemplatesPath);
					}

					if ((buildModes & AdfBuildMode.Json) == AdfBuildMode.Json)
					{
						var context = new Context(RunnableContext, projIR.CompilerSettings["TargetPath"].ToString(),
							AdfVersion.AdfV2, false, includeBimlFlex);
						// A fresh manager is built here, so JSON output does not share
						// registrations with the ARM branch.
						var dataFactoryManager = EmitDataFactory(context, dataFactory);

						var writePath = Path.Combine(projIR.CompilerSettings["TargetPath"].ToString(), "DataFactories", dataFactory.Name, "multipleJsonFiles");
						dataFactoryManager.WriteMultipleJsonFiles(writePath);
					}
				}
			}
			finally
			{
				VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = overrideReadOnly;
			}

			return predecessorIR;
		}

		private DataFactoryManager EmitDataFactory(Context context, AstAdfDataFactoryNode dataFactoryNode)
		{
			// The manager is attached to the context before any translator runs, because later
			// steps reach it through context.DataFactoryManager.
			var dataFactoryManager = new DataFactoryManager(dataFactoryNode);
			context.DataFactoryManager = dataFactoryManager;
			
			// These two tags are read with false as the second argument, while the key vault
			// branch below reads AzureFunctionBridgeName without it.
			var bridgeName = dataFactoryNode.GetTag("AzureFunctionBridgeName", false);
			var bridgeKey = dataFactoryNode.GetTag("AzureFunctionBridgeKey", false);

			foreach (var linkedService in dataFactoryNode.LinkedServices)
			{
				var translatedLinkedService = LinkedServiceBaseTranslator.Translate(context, linkedService);
				dataFactoryManager.Register(translatedLinkedService);

				// Azure Function linked services may add bridge ARM resources and register key
				// vault secrets, depending on their annotation tags.
				if (linkedService is AstAdfAzureFunctionLinkedServiceNode)
				{
					if (linkedService.Annotations.Any(a => a.Tag == "___BimlFlex_ArmTemplate_EmitAzureFunctionBridge"))
					{
						var genericArmResources = ArmTemplate.BimlFlexAzureFunctionBridgeEmitter.GetGenericArmResources(context, bridgeName, bridgeKey, context.DataFactoryManager.UniqueString);

						foreach (var armResource in genericArmResources)
						{
							dataFactoryManager.Register(armResource);
						}

						dataFactoryManager.EmitBimlFlexAzureFunctionBridge = true;
					}
					var storeNameAnnotation = linkedService.Annotations.FirstOrDefault(a => a.Tag == "___BimlFlex_ArmTemplate_Snowflake_FunctionKey_KeyVault_StoreName");
					var secretNameAnnotation = linkedService.Annotations.FirstOrDefault(a => a.Tag == "___BimlFlex_ArmTemplate_Snowflake_FunctionKey_KeyVault_SecretName");

					// The function key secret is registered only when both the store and the
					// secret annotations exist, and only the first of each is used.
					if (storeNameAnnotation != null && secretNameAnnotation != null)
					{
						context.DataFactoryManager.RegisterKeyVaultSecret(storeNameAnnotation.Text, secretNameAnnotation.Text);
					}
					
					var storeNameAnnotations = linkedService.Annotations.Where(a => a.Tag == "___BimlFlex_ArmTemplate_Snowflake_ConnectionString_KeyVault_StoreName").ToList();
					var secretNameAnnotations = linkedService.Annotations.Where(a => a.Tag == "___BimlFlex_ArmTemplate_Snowflake_ConnectionString_KeyVault_SecretName").ToList();

					// Connection string store and secret annotations pair by position. With 3
					// store names and 2 secret names, only 2 secrets are registered, and any
					// surplus secret names are ignored.
					for (int i = 0; i < storeNameAnnotations.Count; i++)
					{
						var storeNameAnnotation2 = storeNameAnnotations[i];
						var secretNameAnnotation2 = secretNameAnnotations.Count > i ? secretNameAnnotations[i] : null;
						if (storeNameAnnotation2 != null && secretNameAnnotation2 != null)
						{
							context.DataFactoryManager.RegisterKeyVaultSecret(storeNameAnnotation2.Text, secretNameAnnotation2.Text);
						}
					}
				}

				if (linkedService is AstAdfAzureKeyVaultLinkedServiceNode)
				{
					if (linkedService.Annotations.Any(a => a.Tag == "___BimlFlex_ArmTemplate_EmitBimlFlexAutogeneratedAzureKeyVault"))
					{
						dataFactoryManager.EmitBimlFlexAutogeneratedKeyVault = true;
						// emit autogenerated keyvault
						var genericArmResources = ArmTemplate.BimlFlexAutogeneratedKeyVaultEmitter.GetGenericArmResources(context, dataFactoryNode.GetTag("AzureFunctionBridgeName"), dataFactoryNode.GetTag("AzureKeyVault"));

						foreach (var armResource in genericArmResources)
						{
							dataFactoryManager.Register(armResource);
						}
					}
					else
					{
						var accessPolicyResources = ArmTemplate.BimlFlexAutogeneratedKeyVaultEmitter.GetKeyVaultAccessPolicyResources(context, translatedLinkedService.RawName, dataFactoryNode.Name, dataFactoryNode.GetTag("AzureFunctionBridgeName"));
						
						foreach (var armResource in accessPolicyResources)
						{
							dataFactoryManager.Register(armResource);
						}
					}
				}
			}

			// The other node kinds are translated after all linked services, in the fixed order
			// datasets, integration runtimes, data flows, pipelines, triggers.
			foreach (var dataset in dataFactoryNode.Datasets)
			{
				var translatedDataset = DatasetBaseTranslator.Translate(context, dataset);
				dataFactoryManager.Register(translatedDataset);
			}

			foreach (var integrationRuntime in dataFactoryNode.IntegrationRuntimes)
			{
				var translatedIntegrationRuntime = IntegrationRuntimeBaseTranslator.Translate(context, integrationRuntime);
				dataFactoryManager.Register(translatedIntegrationRuntime);
			}

			foreach (var dataflow in dataFactoryNode.Dataflows)
			{
				var translatedDataflow = DataflowBaseTranslator.Translate(context, dataflow);
				dataFactoryManager.Register(translatedDataflow);
			}
			
			foreach (var pipeline in dataFactoryNode.Pipelines)
			{
				var translatedPipeline = PipelineTranslator.Translate(context, pipeline);
				dataFactoryManager.Register(translatedPipeline);
			}
			
			foreach (var trigger in dataFactoryNode.Triggers)
			{
				var translatedTrigger = TriggerBaseTranslator.Translate(context, trigger);
				dataFactoryManager.Register(translatedTrigger);
			}

			return dataFactoryManager;
		}
	}
}
