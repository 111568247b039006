using System;
using System.Diagnostics;
using System.Net;

namespace Evvinor.Business.DFe.Utility
{
    /// <summary>
    /// Registra, no Trace, o que indica a disponibilidade dos web services: destino, status HTTP
    /// e falhas. Não registra caminho, consulta, credenciais nem mensagens remotas.
    /// </summary>
    public static class SessaoObservacaoDisponibilidade
    {
        /// <summary>
        /// Informa o início de uma comunicação (só o servidor do destino).
        /// </summary>
        public static void InformarTransporte(string uri, string protocolo, string papel)
        {
            var servidor = Uri.TryCreate(uri, UriKind.Absolute, out var destino) ? destino.Authority : string.Empty;
            Trace.WriteLine($"DFe {protocolo} {papel}: {servidor}");
        }

        /// <summary>
        /// Informa uma falha da comunicação (só o tipo da exceção).
        /// </summary>
        public static void InformarFalhaAuxiliar(Exception falha) => Trace.WriteLine($"DFe falha: {falha.GetType().Name}");

        /// <summary>
        /// Informa o status HTTP recebido.
        /// </summary>
        public static void InformarRespostaHttp(HttpStatusCode status) => Trace.WriteLine($"DFe HTTP {(int)status}");

        /// <summary>
        /// Informa que a autenticação foi recusada.
        /// </summary>
        public static void InformarRejeicaoAutenticacao() => Trace.WriteLine("DFe autenticação recusada");
    }
}
