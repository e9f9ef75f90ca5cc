// Stand-in for the compiler host's language library: the data factory nodes of the AST.
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Languages.Biml.DataFactory
{
	public class AstAdfDataFactoryNode : AstNode
	{
		public AstAdfDataFactoryNode(IFrameworkItem parent) : base(parent)
		{
		}

		public string Location { get; set; }

		public List<AstAdfGlobalParameterNode> GlobalParameters { get; } = new List<AstAdfGlobalParameterNode>();

		public List<AstAdfLinkedServiceNode> LinkedServices { get; } = new List<AstAdfLinkedServiceNode>();

		public List<AstAdfDatasetNode> Datasets { get; } = new List<AstAdfDatasetNode>();

		public List<AstAdfIntegrationRuntimeNode> IntegrationRuntimes { get; } = new List<AstAdfIntegrationRuntimeNode>();

		public List<AstAdfDataflowNode> Dataflows { get; } = new List<AstAdfDataflowNode>();

		public List<AstAdfPipelineNode> Pipelines { get; } = new List<AstAdfPipelineNode>();

		public List<AstAdfTriggerNode> Triggers { get; } = new List<AstAdfTriggerNode>();
	}

	public enum AdfGlobalParameterDataType
	{
		String,
		Int,
		Float,
		Bool,
		Array,
		Object
	}

	public class AstAdfGlobalParameterNode : AstNode
	{
		public AstAdfGlobalParameterNode(IFrameworkItem parent) : base(parent)
		{
		}

		public AdfGlobalParameterDataType DataType { get; set; }

		public string Value { get; set; }
	}

	public class AstAdfTypedNode : AstNode
	{
		public AstAdfTypedNode(IFrameworkItem parent) : base(parent)
		{
		}

		public string Type { get; set; }

		public TypeProperties TypeProperties { get; set; }
	}

	public class AstAdfLinkedServiceNode : AstAdfTypedNode
	{
		public AstAdfLinkedServiceNode(IFrameworkItem parent) : base(parent)
		{
		}

		public AstAdfIntegrationRuntimeNode ConnectVia { get; set; }

		public List<AstAdfKeyVaultSecretNode> KeyVaultSecrets { get; } = new List<AstAdfKeyVaultSecretNode>();
	}

	public class AstAdfAzureFunctionLinkedServiceNode : AstAdfLinkedServiceNode
	{
		public AstAdfAzureFunctionLinkedServiceNode(IFrameworkItem parent) : base(parent)
		{
			Type = "AzureFunction";
		}
	}

	public class AstAdfAzureKeyVaultLinkedServiceNode : AstAdfLinkedServiceNode
	{
		public AstAdfAzureKeyVaultLinkedServiceNode(IFrameworkItem parent) : base(parent)
		{
			Type = "AzureKeyVault";
		}
	}

	public class AstAdfKeyVaultSecretNode : AstNode
	{
		public AstAdfKeyVaultSecretNode(IFrameworkItem parent) : base(parent)
		{
		}

		public AstAdfLinkedServiceNode Store { get; set; }

		public string PropertyName { get; set; }
	}

	public class AstAdfIntegrationRuntimeNode : AstAdfTypedNode
	{
		public AstAdfIntegrationRuntimeNode(IFrameworkItem parent) : base(parent)
		{
		}
	}

	public class AstAdfDataflowNode : AstAdfTypedNode
	{
		public AstAdfDataflowNode(IFrameworkItem parent) : base(parent)
		{
		}
	}

	public class AstAdfDatasetNode : AstAdfTypedNode
	{
		public AstAdfDatasetNode(IFrameworkItem parent) : base(parent)
		{
		}

		public AstAdfLinkedServiceNode LinkedService { get; set; }
	}

	public class AstAdfPipelineNode : AstNode
	{
		public AstAdfPipelineNode(IFrameworkItem parent) : base(parent)
		{
		}

		public List<AstAdfActivityNode> Activities { get; } = new List<AstAdfActivityNode>();
	}

	public class AstAdfActivityNode : AstAdfTypedNode
	{
		public AstAdfActivityNode(IFrameworkItem parent) : base(parent)
		{
		}

		public AstAdfDatasetNode Input { get; set; }

		public AstAdfDatasetNode Output { get; set; }
	}

	public class AstAdfTriggerNode : AstAdfTypedNode
	{
		public AstAdfTriggerNode(IFrameworkItem parent) : base(parent)
		{
		}

		public AstAdfPipelineNode Pipeline { get; set; }
	}
}
