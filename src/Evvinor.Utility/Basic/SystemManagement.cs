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
        /// ProcessorId has no value. The class and the collection are released here, and the
        /// caller releases the returned object.
        /// </summary>
        private static ManagementObject GetManagementObject()
        {
            using (var managementClass = new ManagementClass("Win32_Processor"))
            using (var instances = managementClass.GetInstances())
            {
                return instances.Cast<ManagementObject>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Obtém a identificação do processador.
        /// </summary>
        /// <returns>Retorna a identificação do processador.</returns>
        public static string GetProcessorId()
        {
            using (var managementObject = GetManagementObject())
            {
                return managementObject?.Properties["ProcessorId"].Value?.ToString();
            }
        }
    }
}
