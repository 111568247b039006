namespace Evvinor.WatchDog
{
    /// <summary>
    /// Configuração do WatchDog válida para todo o processo.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// Indica que o WatchDog foi iniciado com --forceupdate: cada aplicativo é atualizado uma vez,
        /// mesmo que a versão instalada seja a atual.
        /// </summary>
        public static bool ForceUpdate { get; set; }
    }
}
