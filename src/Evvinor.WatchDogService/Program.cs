/*
 * Entry point that hides its console window, starts the LauncherService, and then blocks forever.
 * It exits early if another instance holds the named mutex, unless --forceupdate is passed.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Evvinor.Utility.Basic;
using Evvinor.WatchDog;

namespace Evvinor.WatchDogService
{
    internal class Program
    {
        /// <summary>
        /// Static, so the mutex stays referenced for the life of the process.
        /// </summary>
        private static Mutex currentMutex;

        [DllImport("Kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

        private static void Main(string[] args)
        {
            // This is a substring test on the joined arguments, so any argument containing
            // "--forceupdate" sets the flag.
            Configuration.ForceUpdate = string.Join(",", args)?.Contains("--forceupdate") ?? false;

            if (!Configuration.ForceUpdate && !MutexHelper.IsSingleInstance("Evvinor.WatchDogService"))
                return;

            currentMutex = MutexHelper.OpenOrCreateMutex("Evvinor.WatchDogService");
            // 0 is SW_HIDE.
            ShowWindow(GetConsoleWindow(), 0);
            new LauncherService().Start();

            if (Configuration.ForceUpdate)
                Log.WriteEntry("WatchDog is forcing update [--forceupdate]", error: false);

            // Start returns, so this keeps the process alive.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
