using System.Web;
using Evvinor.Utility.Contract;

namespace Evvinor.Utility.Web.Basic
{
    /// <summary>
    /// Objeto com a implementação para execução na WEB.
    /// </summary>
    public sealed class HttpExecutionStorage : IExecutionStorage
    {
        /// <summary>
        /// Obtém Objeto da execução.
        /// </summary>
        /// <typeparam name="TObject">Tipo Objeto que está sendo trabalhado na instrução.</typeparam>
        /// <param name="key">Identificador do objeto.</param>
        /// <returns>Retorna respectivo objeto.</returns>
        public TObject Get<TObject>(object key) where TObject : class
        {
            // Items lives for one HTTP request; a missing key or a value of another type both give
            // null.
            return HttpContext.Current.Items[key] as TObject;
        }

        /// <summary>
        /// Obtém Objeto da execução como FCU.
        /// </summary>
        /// <typeparam name="TObject">Tipo Objeto que está sendo trabalhado na instrução.</typeparam>
        /// <param name="key">Identificador do objeto.</param>
        /// <returns>Retorna respectivo objeto.</returns>
        public TObject GetAs<TObject>(object key)
        {
            // Unlike Get, a wrong type throws InvalidCastException, and a missing key throws for
            // value types.
            return (TObject)HttpContext.Current.Items[key];
        }

        /// <summary>
        /// Define um objeto do contexto.
        /// </summary>
        /// <param name="key">Identificador do objeto.</param>
        /// <param name="value">Objeto de armazenamento.</param>
        public void Set(object key, object value)
        {
            // A null value is stored as is, so Get returns null for it just as for an absent key.
            HttpContext.Current.Items[key] = value;
        }

        /// <summary>
        /// Remove o objeto do contexto.
        /// </summary>
        /// <param name="key">Identificador do objeto.</param>
        public void Remove(object key)
        {
            HttpContext.Current.Items.Remove(key);
        }
    }
}
