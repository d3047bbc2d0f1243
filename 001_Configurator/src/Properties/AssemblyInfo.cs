using System.Reflection;
using System.Runtime.CompilerServices;

// Read by the about box (AboutFormViewModel).
[assembly: AssemblyProduct("Configurator")]
[assembly: AssemblyDescription("Configurator")]
[assembly: AssemblyCopyright("")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Configurator.Tests")]
