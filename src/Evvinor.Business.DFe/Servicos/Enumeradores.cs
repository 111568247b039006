namespace Evvinor.Business.DFe.Servicos
{
    /// <summary>
    /// Serviços disponíveis. O nome é o TipoDFe seguido da operação (AACBSAutenticar dá
    /// "Autenticar"), e a operação é a chave da configuração e a classe do XML.
    /// </summary>
    public enum Servico
    {
        AACBSAutenticar,
        AACBSBaixarArquivoRetorno,
        AACBSConsultarCreditos,
        AACBSConsultarDebitos,
        AACBSConsultarPagamentos,
        AACBSConsultarRecolhimentos,
        AACBSConsultarLinkDownload,
        AACBSConsultarSituacaoSolicitacao,
        AACBSGerarDarfAdquirente,
        AACBSGerarDarfContribuinte
    }

    /// <summary>
    /// Tipos de documento fiscal eletrônico.
    /// </summary>
    public enum TipoDFe
    {
        AACBS
    }

    /// <summary>
    /// Ambiente do web service.
    /// </summary>
    public enum TipoAmbiente
    {
        /// <summary>
        /// Produção
        /// </summary>
        Producao = 1,

        /// <summary>
        /// Homologação (Produção Restrita)
        /// </summary>
        Homologacao = 2
    }

    /// <summary>
    /// Padrão de NFSe do serviço.
    /// </summary>
    public enum PadraoNFSe
    {
        /// <summary>
        /// O serviço não é de NFSe.
        /// </summary>
        Nenhum
    }
}
