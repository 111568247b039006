using System;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json
{
    /// <summary>
    /// Opção de serialize em formato JSON
    /// </summary>
    public static class JsonHelper
    {
        #region Public Methods

        /// <summary>
        /// Validar se é um Json Válido, foi acrescentado a opção "ignoreIfIsValue" 
        /// para ignora o texto plano que na verdade é um Json plano valido, 
        /// mas pode dar problema dependendo da utilização do mesmo.
        /// </summary>
        /// <param name="json">Json para validação</param>        
        /// <param name="ignoreIfIsValue">Ignorar se o Label não contém chaves (ignorar se for apenas texto plano).</param>
        public static bool IsValidJson(string json, bool ignoreIfIsValue = true)
        {
            // A null argument stays null here and is rejected by the check below.
            json = json?.Trim();

            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            json = json.Replace("\r", "").Replace("\n", "");

            if (ignoreIfIsValue)
            {
                // With ignoreIfIsValue set, plain values such as 42, true or "text" fail here; the
                // text must start and end with matching braces or brackets.
                if (!json.StartsWith("{") || !json.EndsWith("}"))
                {
                    if (!json.StartsWith("[") || !json.EndsWith("]"))
                    {
                        return false;
                    }
                }
            }

            try
            {
                // The parsed token is discarded; only whether parsing throws matters.
                JToken.Parse(json);
                return true;
            }
            catch (Exception)//Errou por qualquer motivo então não é um Json válido... null, errado, vázio, etc...
            {
                return false;
            }
        }

        #endregion Public Methods
    }
}
