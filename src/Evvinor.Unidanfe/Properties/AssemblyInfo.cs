using System.Runtime.CompilerServices;

// O console chama membros internos (EnsureSystemTemporaryDirectory, IsDfeQueueFile).
[assembly: InternalsVisibleTo("Evvinor.Unidanfe.Console")]
[assembly: InternalsVisibleTo("Evvinor.Tests")]
