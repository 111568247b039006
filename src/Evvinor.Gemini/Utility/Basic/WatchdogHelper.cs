using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32.TaskScheduler;

namespace Evvinor.Gemini.Utility.Basic
{
    /// <summary>
    /// Classe auxiliar do watchdog
    /// </summary>
    public static class WatchdogHelper
    {
        /// <summary>
        /// Pasta para guarda das tarefas agendadas
        /// </summary>
        private const string _scheduleFolder = "Evvinor";

        /// <summary>
        /// Nome do serviço
        /// </summary>
        private const string _serviceName = "Evvinor.WatchDogService";

        /// <summary>
        /// Obter o nome do arquivo do serviço
        /// </summary>
        /// <returns></returns>
        private static string GetFileName()
        {
            // The executable is looked up in the application folder, whatever the working
            // directory (a shortcut or a logon start).
            var path = AppDomain.CurrentDomain.BaseDirectory;
            return Path.Combine(path, _serviceName + ".exe");
        }

        /// <summary>
        /// Agendar a execução do serviço
        /// </summary>
        private static void Schedule()
        {
            // Any scheduling failure is swallowed, so Ensure still goes on to start the process.
            try
            {
                var task = TaskService.Instance.NewTask();
                task.Principal.RunLevel = TaskRunLevel.Highest;

                var userId = WindowsIdentity.GetCurrent().Name;
                // The task is tied to the current user and starts one minute after that user logs
                // on.
                task.Triggers.Add(new LogonTrigger { Enabled = true, Delay = System.TimeSpan.FromMinutes(1), UserId = userId });

                task.Actions.Add(new ExecAction(GetFileName()));

                var folder = TaskService.Instance.GetFolder(_scheduleFolder) ?? TaskService.Instance.RootFolder.CreateFolder(_scheduleFolder, TaskSecurity.DefaultTaskSecurity);
                folder.RegisterTaskDefinition(_serviceName + " - " + userId.Replace('\\', '.'), task);
            }
            catch { }
        }

        /// <summary>
        /// Executar o serviço
        /// </summary>
        /// <param name="arguments">Argumentos</param>
        public static void Run(string arguments = null)
        {
            // Every running instance the user may end is killed first, so Run restarts rather than
            // adding a second copy.
            var processes = Process.GetProcessesByName(_serviceName);
            foreach(var process in processes)
            {
                // An elevated watchdog (access denied) or one that has already exited does not stop the restart.
                try
                {
                    process.Kill();
                }
                catch(Win32Exception) { }
                catch(InvalidOperationException) { }
            }

            var fileName = GetFileName();
            if(!File.Exists(fileName))
            {
                return;
            }

            // The "runas" verb asks for elevation; if the user declines, Process.Start throws.
            var info = new ProcessStartInfo { FileName = fileName, Arguments = arguments, Verb = "runas" };
            Process.Start(info);
        }

        /// <summary>
        /// Garantir que o watchdog esteja agendado e em execução
        /// </summary>
        public static void Ensure()
        {
            // Scheduling is redone on every call so the logon task exists even when the process is
            // already running.
            Schedule();

            var processes = Process.GetProcessesByName(_serviceName);
            if(processes.Length > 0)
            {
                return;
            }

            Run();
        }
    }
}
