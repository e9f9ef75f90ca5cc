/*
 * Builds a Pipeline whose only property is its activities array. Each activity is written as its
 * type members plus name, with inputs or outputs holding one dataset reference when set. All
 * activities share one references list, so after Distinct the pipeline depends on each dataset
 * once.
 */
namespace Ixvatro.Biml.AdfEmitter.Translators.Pipelines
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Biml.AdfEmitter.IR;
	using Biml.AdfEmitter.Model;
	using Ixvatro.Languages.Biml.DataFactory;

	internal static class PipelineTranslator
	{
		public static Pipeline Translate(Context context, AstAdfPipelineNode pipelineNode)
		{
			var references = new List<string>();
			var activities = pipelineNode.Activities.Select(activity => "{" + activity.GetTypeMembers(Array.Empty<string>(),
				"\"name\": \"" + JsonEncoding.EncodeJSString(activity.Name) + "\"",
				activity.Input == null ? null : "\"inputs\": [" + activity.Input.GetReference("DatasetReference", references) + "]",
				activity.Output == null ? null : "\"outputs\": [" + activity.Output.GetReference("DatasetReference", references) + "]") + "}").ToList();
			return new Pipeline(pipelineNode.Name, "\"activities\": [" + string.Join(", ", activities) + "]", references);
		}
	}
}
