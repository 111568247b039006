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
            GC.WaitForFullGCComplete(1000);
        }
    }
}
