using Evvinor.Utility.Web.Basic.Api;

namespace Evvinor.Gemini.Utility.Model
{
    /// <summary>
    /// Resultado do login realizado através do refresh token
    /// </summary>
    public enum LoginFromTokenResult : byte
    {
        /// <summary>
        /// Sucesso
        /// </summary>
        Success,

        /// <summary>
        /// Falha
        /// </summary>
        Failed,

        /// <summary>
        /// Sem refresh token
        /// </summary>
        NoToken,

        /// <summary>
        /// Erro interno de servidor
        /// </summary>
        InternalServerError
    }
}
