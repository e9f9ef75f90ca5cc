// Stand-in for the compiler host's workflow engine: the IR and phase types that a phase is run with.
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Engine.IR;

namespace Ixvatro.Flow.FlowFramework.Engine.IR
{
	public interface IIR
	{
		Dictionary<string, object> CompilerSettings { get; }
	}

	public class AstIR : IIR
	{
		public Dictionary<string, object> CompilerSettings { get; } = new Dictionary<string, object>();

		public object RootItem { get; set; }
	}
}

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
	public class RunnableContext
	{
	}

	public abstract class BasicPhase
	{
		private readonly string _condition;

		protected BasicPhase(string workflowUniqueName, RunnableContext runnableContext, string condition)
		{
			RunnableContext = runnableContext;
			_condition = condition;
		}

		public RunnableContext RunnableContext { get; }

		public abstract string Name { get; }

		public abstract Type InputIRType { get; }

		public abstract IIR Execute(IIR predecessorIR);

		protected bool EvaluateCondition(IIR ir)
		{
			return string.IsNullOrEmpty(_condition) || ir.CompilerSettings.TryGetValue(_condition, out var value) && value is true;
		}

		protected bool IsPhaseDisabled(Dictionary<string, object> settings)
		{
			return settings.TryGetValue("DisabledPhases", out var value) && value is IEnumerable<string> names && names.Contains(Name);
		}
	}
}
