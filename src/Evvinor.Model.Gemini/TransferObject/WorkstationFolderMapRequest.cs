namespace Evvinor.Model.Gemini.TransferObject {
    /// <summary>
    /// Pedido para adição de pasta a ser para mapeadas e seu caminho.
    /// </summary>
    public sealed class WorkstationFolderMapRequest : WorkstationFolder {

        /// <summary>
        /// Identificador único da estação.
        /// </summary>
        public long WorkstationID { get; set; }

        /// <summary>
        /// Descrição da pasta.
        /// </summary>
        public string Description { get; set; }


        /// <summary>
        /// Diz se a pasta estará habilitada para sincronização.
        /// Caso esteja desabilitada, nenhum arquivo será transferido.
        /// </summary>
        public bool Enabled { get; set; }

    }

}
