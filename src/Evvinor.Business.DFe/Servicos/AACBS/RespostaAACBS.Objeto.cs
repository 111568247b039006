using System;
using System.Text.Json;

namespace Evvinor.Business.DFe.Servicos.AACBS
{
    internal static partial class RespostaAACBS
    {
        private sealed partial class Objeto
        {
            /// <summary>
            /// Recusa todo membro fora da lista, no caminho do membro.
            /// </summary>
            internal void Aceitar(params string[] nomes)
            {
                foreach (JsonProperty propriedade in json.EnumerateObject())
                {
                    if (Array.IndexOf(nomes, propriedade.Name) < 0)
                    {
                        throw Invalido(propriedade.Name);
                    }
                }
            }

            /// <summary>
            /// O membro está presente (mesmo que nulo).
            /// </summary>
            internal bool Tem(string nome)
            {
                return json.TryGetProperty(nome, out _);
            }

            /// <summary>
            /// Membro obrigatório do tipo pedido; ausente ou de outro tipo, é recusado no seu
            /// caminho.
            /// </summary>
            internal JsonElement Campo(string nome, JsonValueKind tipo)
            {
                if (!json.TryGetProperty(nome, out JsonElement elemento) || elemento.ValueKind != tipo)
                {
                    throw Invalido(nome);
                }
                return elemento;
            }
        }
    }
}
