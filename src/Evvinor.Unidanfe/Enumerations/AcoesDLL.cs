namespace Evvinor.Unidanfe.Enumerations
{
    /// <summary>
    /// Ações executadas pela DLL da Unidanfe. Cada ação tem dois nomes, o da biblioteca e o do
    /// console, com o mesmo valor, para que o JSON gravado pela biblioteca seja lido pelo console
    /// como a mesma ação.
    /// </summary>
    public enum AcoesDLL
    {
        Dfe = 0,
        EmailExt = 1,
        InfoContasEmail = 2,
        Emails = 3,
        Configurar = 4,
        Licencas = 5,
        Envia_Email = 6,
        ContaEmail = 7,

        DFE = Dfe,
        EMAIL_EXT = EmailExt,
        INFO = InfoContasEmail,
        EMAILS = Emails,
        CONFIGURAR = Configurar,
        LICENCAS = Licencas,
        ENVIAEMAIL = Envia_Email,
        CONTAEMAIL = ContaEmail
    }
}
