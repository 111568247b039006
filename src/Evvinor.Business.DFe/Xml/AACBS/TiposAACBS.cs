namespace Evvinor.Business.DFe.Xml.AACBS
{
    /// <summary>
    /// Tipo do arquivo de retorno consultado. Zero não é um tipo: fica fora do XML.
    /// </summary>
    public enum TipoConsultaAACBS
    {
        /// <summary>
        /// Débitos (DF-e do adquirente)
        /// </summary>
        Debitos = 1,

        /// <summary>
        /// Créditos (DF-e do informante)
        /// </summary>
        Creditos = 2,

        /// <summary>
        /// Pagamentos (DARF como adquirente)
        /// </summary>
        Pagamentos = 3,

        /// <summary>
        /// Recolhimentos (DF-e do fabricante)
        /// </summary>
        Recolhimentos = 4
    }

    /// <summary>
    /// Situação de uma solicitação assíncrona. Zero não é uma situação: fica fora do XML.
    /// </summary>
    public enum SituacaoSolicitacaoAACBS
    {
        /// <summary>
        /// PENDENTE
        /// </summary>
        Pendente = 1,

        /// <summary>
        /// EM_PROCESSAMENTO
        /// </summary>
        EmProcessamento = 2,

        /// <summary>
        /// CONCLUIDA
        /// </summary>
        Concluida = 3,

        /// <summary>
        /// ERRO
        /// </summary>
        Erro = 4,

        /// <summary>
        /// EXPIRADA
        /// </summary>
        Expirada = 5
    }
}
