using System.Reflection;

// The product name and version identify this tool to the light solution service (ModeSolutionLicenseManagement).
[assembly: AssemblyTitle("MassDeploymentTool")]
[assembly: AssemblyProduct("MassDeploymentTool")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
