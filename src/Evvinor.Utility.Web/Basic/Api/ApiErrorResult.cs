namespace Evvinor.Utility.Web.Basic.Api
{
    /// <summary>
    /// Resultado de erro retornado pela API.
    /// </summary>
    public sealed class ApiErrorResult
    {
        /// <summary>
        /// Mensagem de erro a ser retornada pela API.
        /// </summary>
        public string Message { get; set; }
    }
}
