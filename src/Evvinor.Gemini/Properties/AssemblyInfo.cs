using System.Reflection;
using System.Runtime.CompilerServices;

// The title and company name the per-user files (Documents\<Company>\<Identifier>\<Title>.txt), and
// the version must equal the one the server answers at Api/Auth/Version/.
[assembly: AssemblyTitle("Evvinor.Gemini")]
[assembly: AssemblyCompany("Evvinor")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Evvinor.Tests")]
