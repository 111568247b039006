using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Evvinor.Tests")]
