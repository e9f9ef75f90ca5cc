/*
 * Turns a dataset node into a Dataset resource, adding linkedServiceName after the type members
 * when a linked service is set. GetReference records "linkedServices/NAME", so the dataset depends
 * on that service.
 */
namespace Ixvatro.Biml.AdfEmitter.Translators.Datasets
{
	using System;
	using System.Collections.Generic;
	using Biml.AdfEmitter.IR;
	using Biml.AdfEmitter.Model;
	using Ixvatro.Languages.Biml.DataFactory;

	internal static class DatasetBaseTranslator
	{
		public static Dataset Translate(Context context, AstAdfDatasetNode datasetNode)
		{
			var references = new List<string>();
			var linkedServiceName = datasetNode.LinkedService == null ? null : "\"linkedServiceName\": " + datasetNode.LinkedService.GetReference("LinkedServiceReference", references);
			return new Dataset(datasetNode.Name, datasetNode.GetTypeMembers(Array.Empty<string>(), linkedServiceName), references);
		}
	}
}
