/*
 * Checks that deserializing JSON through AstNodeConverter builds typed AST nodes. A
 * "bimlObjectType" name picks the concrete subtype, and a string equal to another node's "guid"
 * resolves to that same instance. Enum text maps to enum values, and "typeProperties" becomes a
 * bag of plain, nested and list entries. A small TestNode hierarchy checks subtype selection in
 * single and list members, and an unknown type name must throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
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
		/// <summary>
		/// Hands the converter AstNode as the base type for a whole root document.
		/// </summary>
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
					""typeProperties"": { ""baseUrl"": ""u"", ""retries"": 3, ""empty"": """", ""auth"": { ""kind"": ""msi"" }, ""deep"": { ""ids"": [ 1, 2 ], ""x"": { ""y"": { ""z"": 1 } } }, ""scopes"": [ ""a"", { ""x"": 1 } ] } } ] } ] }");

			var factory = root.DataFactories.Single();
			var linkedService = factory.LinkedServices.Single();
			Assert.IsType<AstAdfAzureKeyVaultLinkedServiceNode>(linkedService);
			Assert.Equal("AzureKeyVault", linkedService.Type);
			// The dataset names "g-ls" before the linked service with that guid appears, yet
			// Assert.Same requires the very node built from it, not a copy.
			Assert.Same(linkedService, factory.Datasets.Single().LinkedService);
			Assert.Equal(AdfGlobalParameterDataType.Bool, factory.GlobalParameters.Single().DataType);

			var bag = linkedService.TypeProperties.Properties;
			// Six keys give five entries; by the indexes below, bag[0] is baseUrl and "empty" gets
			// no entry.
			Assert.Equal(5, bag.Count);
			var retries = (TypeProperty)bag[1];
			// The number keeps its text "3" as Value and the int 3 as RawData.
			Assert.Equal(("retries", "3", 3), (retries.Name, retries.Value, (int)retries.RawData));
			Assert.Equal("msi", ((TypeProperty)((NestedTypeProperty)bag[2]).Properties.Single()).Value);
			var deep = (NestedTypeProperty)bag[3];
			// A nested array of numbers stays one property holding its compact JSON text, while
			// the object "x" becomes another nested entry.
			Assert.Equal("[1,2]", ((TypeProperty)deep.Properties[0]).Value);
			Assert.Equal("y", ((TypeProperty)((NestedTypeProperty)deep.Properties[1]).Properties.Single()).Name);
			// A mixed array becomes a TypePropertyList: the string "a" is a plain entry and the
			// object a nested one.
			var scopes = (TypePropertyList)bag[4];
			Assert.Equal("a", ((TypeProperty)scopes.Properties[0]).Value);
			Assert.Equal("x", ((TypeProperty)((NestedTypeProperty)scopes.Properties[1]).Properties.Single()).Name);
		}

		/// <summary>
		/// Has a single child and a list member, so subtype selection is checked in both positions.
		/// </summary>
		public class TestNode : AstNode
		{
			public TestNode(IFrameworkItem parent) : base(parent)
			{
			}

			public TestNode Child { get; set; }

			public List<TestNode> Items { get; } = new List<TestNode>();
		}

		public class TestLeafNode : TestNode
		{
			public TestLeafNode(IFrameworkItem parent) : base(parent)
			{
			}

			public string Extra { get; set; }
		}

		[Fact]
		public void FillsTheMembersOfTheSubtypeThatTheTypeNameSelects()
		{
			// The casts below fail unless "TestLeafNode" yields that subtype, with its Extra
			// filled, in both positions.
			var node = JsonConvert.DeserializeObject<TestNode>(@"{ ""child"": { ""bimlObjectType"": ""TestLeafNode"", ""extra"": ""c"" },
				""items"": [ { ""bimlObjectType"": ""TestLeafNode"", ""extra"": ""i"" } ] }", new AstNodeConverter(astNode: typeof(TestNode)));

			Assert.Equal("c", ((TestLeafNode)node.Child).Extra);
			Assert.Equal("i", ((TestLeafNode)node.Items.Single()).Extra);
		}

		[Fact]
		public void UnknownObjectTypeFails()
		{
			// A type name that matches no node type must throw.
			Assert.Throws<InvalidOperationException>(() => Read(@"{ ""dataFactories"": [ { ""bimlObjectType"": ""AstNoSuchNode"" } ] }"));
		}
	}
}
