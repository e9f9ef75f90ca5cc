// Stand-in for the compiler host's language library: the AST nodes and enums this project reads.
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.DataFactory;
using Newtonsoft.Json.Linq;

namespace Ixvatro.Flow.FlowFramework.Model
{
	public interface IFrameworkItem
	{
	}

	public class TypeProperty : IFrameworkItem
	{
		public TypeProperty(IFrameworkItem parent)
		{
		}

		public string Name { get; set; }

		public string Value { get; set; }

		public JToken RawData { get; set; }
	}

	public class NestedTypeProperty : IFrameworkItem
	{
		public NestedTypeProperty(IFrameworkItem parent)
		{
		}

		public string Name { get; set; }

		public List<IFrameworkItem> Properties { get; } = new List<IFrameworkItem>();
	}

	public class TypePropertyList : IFrameworkItem
	{
		public TypePropertyList(IFrameworkItem parent)
		{
		}

		public string Name { get; set; }

		public List<IFrameworkItem> Properties { get; } = new List<IFrameworkItem>();
	}

	public class TypeProperties : IFrameworkItem
	{
		public TypeProperties(IFrameworkItem parent)
		{
		}

		public List<IFrameworkItem> Properties { get; } = new List<IFrameworkItem>();
	}
}

namespace Ixvatro.Languages.Biml
{
	public class AstNode : IFrameworkItem
	{
		public AstNode(IFrameworkItem parent)
		{
		}

		public string Name { get; set; }

		public List<AstAnnotationNode> Annotations { get; } = new List<AstAnnotationNode>();
	}

	public class AstAnnotationNode : AstNode
	{
		public AstAnnotationNode(IFrameworkItem parent) : base(parent)
		{
		}

		public string Tag { get; set; }

		public string Text { get; set; }
	}

	public class AstRootNode : AstNode
	{
		public AstRootNode(IFrameworkItem parent) : base(parent)
		{
		}

		public List<AstAdfDataFactoryNode> DataFactories { get; } = new List<AstAdfDataFactoryNode>();
	}
}

namespace Ixvatro.Languages.Biml.Platform
{
	public enum AdfVersion
	{
		AdfV1,
		AdfV2
	}

	[System.Flags]
	public enum AdfBuildMode
	{
		None = 0,
		ArmTemplate = 1,
		Json = 2
	}
}
