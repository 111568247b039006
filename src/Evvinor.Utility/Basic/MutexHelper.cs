using System.Threading;

namespace Evvinor.Utility.Basic
{
    /// <summary>
    /// Classe auxiliar para gerenciamento de <see cref="Mutex"/>.
    /// </summary>
    public static class MutexHelper
    {
        /// <summary>
        /// Verifica se o <see cref="Thread"/> que está solicitando executar
        /// é a primeira instância para o nome do <see cref="Mutex" /> solicitado.
        /// </summary>
        /// <param name="mutexName">Nome do <see cref="Mutex"/>.</param>
        /// <returns>Retorna <c>true</c> se o nome do <see cref="Mutex"/> solicitado for diferente das demais instância. <c>false</c> indica que é a 2º instância ou superior.</returns>
        public static bool IsSingleInstance(string mutexName)
        {
            // The handle closes on return, so the name stays taken only while another handle is
            // open; repeated calls in one process can return true.
            using (new Mutex(true, mutexName, out bool createdNew))
                return createdNew;
        }

        /// <summary>
        /// Abre um <see cref="Mutex"/> existente com o nome solicitado ou,
        /// em caso de não-existência, cria um novo.
        /// </summary>
        /// <param name="mutexName">Nome do <see cref="Mutex"/>.</param>
        /// <returns>Retorna um objeto do tipo <see cref="Mutex"/> que foi solicitado.</returns>
        public static Mutex OpenOrCreateMutex(string mutexName)
        {
            // Ownership is granted only if this call creates the mutex; the caller disposes the
            // returned mutex.
            return new Mutex(true, mutexName, out _);
        }
    }
}
