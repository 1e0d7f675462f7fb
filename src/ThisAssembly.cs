using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.216.537")]
[ExcludeFromCodeCoverage]
static class ThisAssembly
{
	internal const string AssemblyTitle = "Ixdalin.Map.Infrastructure";
	internal const bool IsPrerelease = false;
	internal const bool IsPublicRelease = false;
	internal const string AssemblyInformationalVersion = "4.0.8+edaff5d226";
	internal const string AssemblyVersion = "4.0.8.45037";
	internal const string AssemblyFileVersion = "4.0.8.45037";
	internal const string AssemblyConfiguration = "Release";
	internal const string RootNamespace = "Ixdalin.Map.Infrastructure";
	internal const string AssemblyName = "Ixdalin.Map.Infrastructure";
	internal const string GitCommitId = "edaff5d226ae9598d2cb6e60b647fe991d7c6a21";
	internal static readonly DateTime GitCommitDate = new DateTime(637721502490000000L, DateTimeKind.Utc);
}
