using System;
using System.IO;
using Ixvatro.Biml.AdfEmitter;
using Ixvatro.Biml.AdfEmitter.Converters;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Newtonsoft.Json;

namespace Example
{
	/// <summary>
	/// Does the compiler host's part: reads the AST, sets the compiler settings and runs the phase.
	/// Usage: &lt;ast.json&gt; &lt;targetPath&gt; [buildModes, default "Json, ArmTemplate"]
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			new AdfEmitterPhase("example", new RunnableContext()).Execute(CreateIR(args[0], args[1], args.Length > 2 ? args[2] : "Json, ArmTemplate"));
		}

		public static AstIR CreateIR(string astPath, string targetPath, string buildModes)
		{
			var ir = new AstIR { RootItem = JsonConvert.DeserializeObject<AstRootNode>(File.ReadAllText(astPath), new AstNodeConverter(astNode: typeof(AstNode))) };
			ir.CompilerSettings["TargetPath"] = targetPath;
			ir.CompilerSettings["AdfBuildMode"] = Enum.Parse<AdfBuildMode>(buildModes);
			ir.CompilerSettings["EnableBimlFlex"] = true;
			return ir;
		}
	}
}
