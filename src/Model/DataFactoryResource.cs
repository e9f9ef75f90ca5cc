/*
 * Holds a data-factory resource as prebuilt JSON text and writes it as the members of a resource
 * object. GetJson picks the name form, adds apiVersion and dependsOn only for ARM output, and
 * splices in the properties text as given. Each subclass only fixes the kind that ends the type,
 * e.g. "datasets" gives "Microsoft.DataFactory/factories/datasets".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixvatro.Biml.AdfEmitter.IR;

namespace Ixvatro.Biml.AdfEmitter.Model
{
	/// <summary>
	/// One data-factory resource: its name, its kind, the members of its "properties" object and
	/// the resources it references, e.g. "linkedServices/ls".
	/// </summary>
	internal abstract class DataFactoryResource
	{
		private readonly string _kind;

		private readonly string _properties;

		private readonly List<string> _references;

		protected DataFactoryResource(string kind, string name, string properties, IEnumerable<string> references)
		{
			_kind = kind;
			// The name is stored escaped so it can go inside quotes and ARM expressions.
			Name = JsonEncoding.EncodeJSString(name);
			_properties = properties;
			// Distinct drops repeats: a pipeline whose activities read and write the same dataset
			// gets one dependsOn entry for it.
			_references = references.Distinct().ToList();
		}

		public string Name { get; private set; }

		public void GetJson(StringBuilder sb, Context context, ref bool emitEncryption, bool armTemplate, bool linkedTemplate, bool plainName)
		{
			// With plainName false, the name becomes "[concat(parameters('factoryName'),
			// '/NAME')]", which makes the resource a child of the factory.
			sb.Append("\"name\": \"" + (plainName ? Name : "[concat(parameters('factoryName'), '/" + Name + "')]") + "\", ");
			sb.Append("\"type\": \"Microsoft.DataFactory/factories/" + _kind + "\", ");
			if (armTemplate)
			{
				sb.Append("\"apiVersion\": \"" + context.VersionResource.GetString("ApiVersion") + "\", ");
				if (!linkedTemplate)
				{
					// Example: references ["linkedServices/ls"] give dependsOn
					// ["[variables('factoryId')]", "[concat(variables('factoryId'),
					// '/linkedServices/ls')]"]. Linked templates skip dependsOn and rely on the
					// master's part order instead.
					var dependsOn = new[] { "[variables('factoryId')]" }.Concat(_references.Select(r => "[concat(variables('factoryId'), '/" + r + "')]"));
					sb.Append("\"dependsOn\": [\"" + string.Join("\", \"", dependsOn) + "\"], ");
				}
			}
			// _properties must already be valid member text. Properties come last, so no trailing
			// comma is needed.
			sb.Append("\"properties\": {" + _properties + "}");
		}
	}

	internal class IntegrationRuntime : DataFactoryResource
	{
		public IntegrationRuntime(string name, string properties, IEnumerable<string> references) : base("integrationRuntimes", name, properties, references)
		{
		}
	}

	internal class LinkedService : DataFactoryResource
	{
		public LinkedService(string name, string properties, IEnumerable<string> references) : base("linkedServices", name, properties, references)
		{
			// Keeps the unescaped name, unlike Name.
			RawName = name;
		}

		public string RawName { get; private set; }
	}

	internal class Dataset : DataFactoryResource
	{
		public Dataset(string name, string properties, IEnumerable<string> references) : base("datasets", name, properties, references)
		{
		}
	}

	internal class Dataflow : DataFactoryResource
	{
		public Dataflow(string name, string properties, IEnumerable<string> references) : base("dataflows", name, properties, references)
		{
		}
	}

	internal class Pipeline : DataFactoryResource
	{
		public Pipeline(string name, string properties, IEnumerable<string> references) : base("pipelines", name, properties, references)
		{
		}
	}

	internal class Trigger : DataFactoryResource
	{
		public Trigger(string name, string properties, IEnumerable<string> references) : base("triggers", name, properties, references)
		{
		}
	}
}
