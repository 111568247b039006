namespace Evvinor.Gemini.Utility.Model
{
    /// <summary>
    /// Objeto para representar uma resposta da API em mensagem
    /// </summary>
    public sealed class Message
    {
        /// <summary>
        /// Título-resumo da mensagem
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Detalhes completos da mensagem
        /// </summary>
        public string Details { get; set; }
    }
}
