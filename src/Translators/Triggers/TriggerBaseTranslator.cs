/*
 * Turns a trigger node into a Trigger resource. When a pipeline is set, it adds a pipelines array
 * with one pipelineReference and records "pipelines/NAME", so the trigger depends on that
 * pipeline.
 */
namespace Ixvatro.Biml.AdfEmitter.Translators.Triggers
{
	using System;
	using System.Collections.Generic;
	using Biml.AdfEmitter.IR;
	using Biml.AdfEmitter.Model;
	using Ixvatro.Languages.Biml.DataFactory;

	internal static class TriggerBaseTranslator
	{
		public static Trigger Translate(Context context, AstAdfTriggerNode triggerNode)
		{
			var references = new List<string>();
			var pipelines = triggerNode.Pipeline == null ? null : "\"pipelines\": [{\"pipelineReference\": " + triggerNode.Pipeline.GetReference("PipelineReference", references) + "}]";
			return new Trigger(triggerNode.Name, triggerNode.GetTypeMembers(Array.Empty<string>(), pipelines), references);
		}
	}
}
