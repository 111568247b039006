namespace Evvinor.Unidanfe.Services.Email
{
    /// <summary>
    /// Formato do remetente no envio de e-mail; a DLL recebe o nome do membro
    /// </summary>
    public enum FormatoRemetente
    {
        SELF
    }
}
