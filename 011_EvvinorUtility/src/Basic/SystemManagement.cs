using System.Linq;
using System.Management;

namespace Evvinor.Utility.Basic
{
    /// <summary>
    /// Classe helper para comandos de Gerência Windows.
    /// </summary>
    public static class SystemManagement
    {
        /// <summary>
        /// Reads the first Win32_Processor instance only; null comes back when there is none or
        /// ProcessorId has no value.
        /// </summary>
        private static ManagementObject GetManagementObject() =>
            new ManagementClass("Win32_Processor")
                .GetInstances()
                .Cast<ManagementObject>()
                .FirstOrDefault();

        /// <summary>
        /// Obtém a identificação do processador.
        /// </summary>
        /// <returns>Retorna a identificação do processador.</returns>
        public static string GetProcessorId() =>
            GetManagementObject()?.Properties["ProcessorId"].Value?.ToString();
    }
}
