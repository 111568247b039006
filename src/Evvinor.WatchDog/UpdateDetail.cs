namespace Evvinor.WatchDog
{
    /// <summary>
    /// Detalhes da atualização de um aplicativo: o que o endereço de atualização informa e o que o
    /// atualizador grava em <c>&lt;Name&gt;.version</c>.
    /// </summary>
    public class UpdateDetail
    {
        public string Name { get; set; }

        /// <summary>
        /// Versão do aplicativo; "0" indica que a última atualização falhou.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Endereço de download do instalador.
        /// </summary>
        public string UpdateUrl { get; set; }

        public bool Silent { get; set; }

        public bool LastUpdatedSuccessfully { get; set; }
    }
}
