/*
 * Holds the settings for one emission run and picks the embedded resource set that matches the
 * chosen ADF version.
 */
using System;
using System.Resources;
using System.Reflection;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.AdfEmitter.IR
{
	internal class Context
	{
		public AdfVersion AdfVersion { get; set; }

		public ResourceManager VersionResource { get; private set; }

		public string TargetPath { get; private set; }

		public RunnableContext RunnableContext { get; private set; }
		public bool EmitArmTemplate { get; private set; }
		
		public DataFactoryManager DataFactoryManager { get; set; }
		
		public bool EnableBimlFlex { get; set; }

		public Context(RunnableContext runnableContext, string targetPath, AdfVersion adfVersion, bool emitArmTemplate, bool enableBimlFlex)
		{
			RunnableContext = runnableContext;
			AdfVersion = adfVersion;
			TargetPath = targetPath;
			EmitArmTemplate = emitArmTemplate;
			EnableBimlFlex = enableBimlFlex;

			// Only the V1 and V2 versions are accepted, and any other value throws.
			// VersionResource is fixed here, so changing AdfVersion later through its setter does
			// not change which resources are used.
			switch (adfVersion)
			{
				case AdfVersion.AdfV1:
					VersionResource = new ResourceManager("Ixvatro.Biml.AdfEmitter.Content.AdfV1", Assembly.GetExecutingAssembly());
					break;
				case AdfVersion.AdfV2:
					VersionResource = new ResourceManager("Ixvatro.Biml.AdfEmitter.Content.AdfV2", Assembly.GetExecutingAssembly());
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(adfVersion));
			};
		}
	}
}
