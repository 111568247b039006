/*
 * Caches OAuth token responses per client, keyed by a SHA-256 hash of issuer and client ID, with
 * one entry per environment and secret inside each client group. Obter prunes idle groups, reuses
 * a cached token while it is still usable, and otherwise calls the supplied issuer, allowing at
 * most two issuance attempts per client per hour. Each cached response is also recorded in a weak
 * table, so Invalidar can drop exactly that entry later. The global dictionary is guarded by its
 * own lock, and each group is guarded by locking the group itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.CompilerServices;
using Evvinor.Business.DFe.Xml.AACBS;

namespace Evvinor.Business.DFe.Servicos.AACBS
{
    internal static class CacheAutenticacao
    {
        /// <summary>
        /// Usuarios counts Obter calls currently using this group, and Tentativas holds the start
        /// times of recent issuance attempts.
        /// </summary>
        private sealed class Cliente
        {
            internal DateTimeOffset UltimoUso;
            internal int Usuarios;
            internal readonly Queue<DateTimeOffset> Tentativas = new Queue<DateTimeOffset>();
            internal readonly Dictionary<string, Token> Tokens = new Dictionary<string, Token>();
        }

        private sealed class Token
        {
            internal RetAutenticar Resposta;
            internal DateTimeOffset UtilizavelAte;
            internal Cliente Cliente;
            internal string Revisao;
        }

        private static readonly Dictionary<string, Cliente> Clientes = new Dictionary<string, Cliente>();
        /// <summary>
        /// Maps each issued response object to its cache entry without keeping the response alive,
        /// so Invalidar can find the entry by reference.
        /// </summary>
        private static readonly ConditionalWeakTable<RetAutenticar, Token> Emitidos = new ConditionalWeakTable<RetAutenticar, Token>();
        private static readonly TimeSpan Janela = TimeSpan.FromHours(1);

        internal static RetAutenticar Obter(
            string emissor, TipoAmbiente ambiente, string id, string segredo,
            Func<DateTimeOffset> relogio, Func<RetAutenticar> emitir)
        {
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(segredo))
            {
                throw new InvalidOperationException("AACBS: informe ClientID e ClientSecret para autenticar."); 
            }
            var cliente = Derivar(emissor, id);
            // The revision includes environment and secret, so changing either creates a separate
            // token while sharing the client's attempt limit.
            var revisao = Derivar(cliente, ambiente.ToString(), segredo);
            Cliente grupo;
            lock (Clientes)
            {
                var agora = DateTimeOffset.UtcNow;
                // Only groups with no active callers that have been idle for at least an hour are
                // removed.
                foreach (var fora in Clientes.Where(p => p.Value.Usuarios == 0 && agora - p.Value.UltimoUso >= Janela).Select(p => p.Key).ToArray())
                {
                    Clientes.Remove(fora);
                }

                if (!Clientes.TryGetValue(cliente, out grupo))
                {
                    Clientes.Add(cliente, grupo = new Cliente());
                }

                // Incremented inside the global lock so pruning cannot remove the group while this
                // call uses it; the finally block undoes it.
                grupo.Usuarios++;
            }

            try
            {
                // Serializes issuance per client, so concurrent callers wait and then reuse the
                // token the first caller cached.
                lock (grupo)
                {
                    var inicio = relogio();
                    foreach (var vencido in grupo.Tokens.Where(p => p.Value.UtilizavelAte <= inicio).Select(p => p.Key).ToArray())
                    {
                        grupo.Tokens.Remove(vencido);
                    }

                    Token token;
                    if (grupo.Tokens.TryGetValue(revisao, out token))
                    {
                        return token.Resposta;
                    }

                    while (grupo.Tentativas.Count != 0 && inicio - grupo.Tentativas.Peek() >= Janela)
                    {
                        grupo.Tentativas.Dequeue();
                    }

                    // Attempts are queued before emitir runs, so error responses and thrown
                    // exceptions still use up one of the two hourly slots.
                    if (grupo.Tentativas.Count >= 2)
                    {
                        throw new InvalidOperationException("AACBS: limite local de duas tentativas de emissão de token em uma hora.");
                    }

                    grupo.Tentativas.Enqueue(inicio);
                    var resposta = emitir();
                    // Error responses are returned uncached, and no weak-table entry is recorded
                    // for them.
                    if (resposta.Error != null)
                    {
                        return resposta;
                    }

                    // Without ExpiresIn, the duration is 3600 and the token is usable for 3540
                    // seconds; with ExpiresIn 90, the margin is min(60, 45), giving 45 seconds.
                    var duracao = Math.Min(resposta.ExpiresIn.GetValueOrDefault(3600), 3600);
                    var ate = inicio.AddSeconds(duracao - Math.Min(60d, duracao / 2d));
                    // If emitir took long enough that the safety margin has already passed, the
                    // token is rejected rather than cached.
                    if (relogio() >= ate)
                    {
                        throw new InvalidOperationException("AACBS: token recebido fora do prazo de utilização.");
                    }

                    var emitido = new Token { Cliente = grupo, Revisao = revisao, Resposta = resposta, UtilizavelAte = ate };
                    grupo.Tokens[revisao] = emitido;
                    Emitidos.Add(resposta, emitido);
                    return resposta;
                }
            }
            finally
            {
                lock (Clientes)
                {
                    grupo.UltimoUso = DateTimeOffset.UtcNow;
                    grupo.Usuarios--;
                }
            }
        }

        internal static void Invalidar(RetAutenticar usado)
        {
            Token emitido;
            if (!Emitidos.TryGetValue(usado, out emitido))
            {
                return;
            }

            lock (emitido.Cliente)
            {
                Token atual;
                // Removes the entry only if it is still this same token, so a newer token cached
                // under the revision survives.
                if (emitido.Cliente.Tokens.TryGetValue(emitido.Revisao, out atual) && ReferenceEquals(emitido, atual))
                {
                    emitido.Cliente.Tokens.Remove(emitido.Revisao);
                }
            }
        }

        /// <summary>
        /// BinaryWriter length-prefixes each string, so ("ab","c") and ("a","bc") produce different
        /// hashes.
        /// </summary>
        private static string Derivar(params string[] componentes)
        {
            using (var conteudo = new MemoryStream())
            using (var gravador = new BinaryWriter(conteudo, Encoding.UTF8, true))
            using (var hash = SHA256.Create())
            {
                foreach (var item in componentes)
                {
                    gravador.Write(item);
                }

                gravador.Flush();
                conteudo.Position = 0;
                return Convert.ToBase64String(hash.ComputeHash(conteudo));
            }
        }
    }
}
