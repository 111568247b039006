using Newtonsoft.Json.Serialization;

namespace Evvinor.Utility.Basic
{
    public static partial class ValueBinder
    {
        /// <summary>
        /// Forma um valor de uma propriedade do contrato JSON.
        /// </summary>
        /// <param name="object">Objeto que terá a propriedade setada.</param>
        /// <param name="property">Propriedade do contrato; nula quando a chave não existe no contrato.</param>
        /// <param name="value">Valor que será setado na propriedade.</param>
        /// <returns>Indica se o valor foi ou não setado em um objeto.</returns>
        public static bool SetValue(object @object, JsonProperty property, object value) =>
            property != default && property.Writable &&
            SetValue(@object, property.PropertyType, property.ValueProvider.GetValue, property.ValueProvider.SetValue, value);
    }
}
