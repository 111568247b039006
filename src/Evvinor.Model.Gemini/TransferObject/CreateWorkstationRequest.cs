namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Pedido para criação de uma nova estação.
    /// </summary>
    public class CreateWorkstationRequest {

        /// <summary>
        /// Nome da máquina em que o Gemini Client está rodando.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Identificador único da máquina em que o Gemini Client está rodando.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Nome do usuário da máquina em que o Gemini Client está rodando.
        /// </summary>
        public string LocalUserName { get; set; }

        /// <summary>
        /// Nome do grupo, caso a configuração para grupo seja obrigatória.
        /// </summary>
        public string GroupName { get; set; }

    }

}
