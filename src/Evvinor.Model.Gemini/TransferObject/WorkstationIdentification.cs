namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Entidade de identificação de estação de trabalho.
    /// </summary>
    public sealed class WorkstationIdentification {

        /// <summary>
        /// Identificador único de máquina da estação de trabalho.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Nome do usuário local em que o Gemini Client roda.
        /// </summary>
        public string LocalUserName { get; set; }

        /// <summary>
        /// Versão do Gemini Client.
        /// </summary>
        public string Version { get; set; }

    }

}
