using System.Runtime.CompilerServices;

// Os testes chamam LauncherService.Start(), que é internal.
[assembly: InternalsVisibleTo("Evvinor.Tests")]
