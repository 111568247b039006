using System;

namespace Evvinor.Gemini.Utility.Basic
{
    /// <summary>
    /// Gerencia a memória
    /// </summary>
    public static class MemoryManager
    {
        /// <summary>
        /// Liberar memória desnecessária
        /// </summary>
        public static void ReleaseMemory()
        {
            // A forced full blocking collection can pause every thread; it runs on every scheduled
            // resume and dispose.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            // Mono has no full-GC notification and throws here; the forced collection above is
            // already complete when it returns.
            try { GC.WaitForFullGCComplete(1000); }
            catch (NotImplementedException) { }
        }
    }
}
