using System;
using System.Linq;
using Ixvatro.Biml.AdfEmitter.Converters;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.DataFactory;
using Newtonsoft.Json;
using Xunit;

namespace Ixvatro.Biml.AdfEmitter.Tests
{
	public class AstNodeConverterTests
	{
		private static AstRootNode Read(string json)
		{
			return JsonConvert.DeserializeObject<AstRootNode>(json, new AstNodeConverter(astNode: typeof(AstNode)));
		}

		[Fact]
		public void ReadsSubtypesGuidReferencesEnumsAndTypePropertyBags()
		{
			var root = Read(@"{ ""dataFactories"": [ {
				""name"": ""f"",
				""globalParameters"": [ { ""name"": ""p"", ""dataType"": ""AdfGlobalParameterDataType.Bool"", ""value"": ""true"" } ],
				""datasets"": [ { ""name"": ""d"", ""linkedService"": ""g-ls"" } ],
				""linkedServices"": [ { ""guid"": ""g-ls"", ""bimlObjectType"": ""AstAdfAzureKeyVaultLinkedServiceNode"", ""name"": ""kv"",
					""typeProperties"": { ""baseUrl"": ""u"", ""retries"": 3, ""empty"": """", ""auth"": { ""kind"": ""msi"" }, ""scopes"": [ ""a"", { ""x"": 1 } ] } } ] } ] }");

			var factory = root.DataFactories.Single();
			var linkedService = factory.LinkedServices.Single();
			Assert.IsType<AstAdfAzureKeyVaultLinkedServiceNode>(linkedService);
			Assert.Equal("AzureKeyVault", linkedService.Type);
			Assert.Same(linkedService, factory.Datasets.Single().LinkedService);
			Assert.Equal(AdfGlobalParameterDataType.Bool, factory.GlobalParameters.Single().DataType);

			var bag = linkedService.TypeProperties.Properties;
			Assert.Equal(4, bag.Count);
			var retries = (TypeProperty)bag[1];
			Assert.Equal(("retries", "3", 3), (retries.Name, retries.Value, (int)retries.RawData));
			Assert.Equal("msi", ((TypeProperty)((NestedTypeProperty)bag[2]).Properties.Single()).Value);
			var scopes = (TypePropertyList)bag[3];
			Assert.Equal("a", ((TypeProperty)scopes.Properties[0]).Value);
			Assert.Equal("x", ((TypeProperty)((NestedTypeProperty)scopes.Properties[1]).Properties.Single()).Name);
		}

		[Fact]
		public void UnknownObjectTypeFails()
		{
			Assert.Throws<InvalidOperationException>(() => Read(@"{ ""dataFactories"": [ { ""bimlObjectType"": ""AstNoSuchNode"" } ] }"));
		}
	}
}
