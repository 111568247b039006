using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Evvinor.Utility.Contract;

namespace Evvinor.Utility.Basic
{
    /// <summary>
    /// Classe utilitária para setar valores em objetos.
    /// </summary>
    public static partial class ValueBinder
    {
        /// <summary>
        /// Returns false when the value counts as empty, but still writes: null for nullable types,
        /// otherwise the minimum of the data type.
        /// </summary>
        private static bool SetGenericValue(object @object, Type propertyType, Func<object, object> getValue, Action<object, object> setValue, object value)
        {
            var changed = true;
            var dataType = propertyType.GetDataType();

            object valueToSet;

            // DateTime.MinValue is treated like a missing value.
            var invalidDateTime = value is DateTime && ((DateTime)value) == DateTime.MinValue;

            if (value == default
                || (value is string && string.IsNullOrWhiteSpace((string)value))
                || invalidDateTime)
            {
                changed = false;
                valueToSet = propertyType.IsNullable() ? 
                    null :
                    ConvertionHelper.GetValue(dataType, Limit.Minimum);
            }
            else if (dataType != default && dataType.IsEnum)
            {
                // Parsed from the value's text, so names and numeric strings both work; an unknown
                // name throws.
                valueToSet = Enum.Parse(dataType, value.ToString());
            }
            else
            {
                // Dictionaries become a JObject and are merged with the current property value
                // read through getValue; JObject values and dictionary-typed properties take the
                // same route, everything else a plain conversion.
                valueToSet = value is IDictionary ?
                    ConvertionHelper.Convert(JObject.FromObject(value), getValue(@object) as IDictionary, propertyType) :
                    typeof(IDictionary).IsAssignableFrom(dataType) || value is JObject ?
                    ConvertionHelper.Convert(value as JObject, getValue(@object) as IDictionary, propertyType) :
                    ConvertionHelper.Convert(value, propertyType);
            }
            setValue(@object, valueToSet);
            return changed;
        }

        /// <summary>
        /// Null and empty text both end as null and report false; whitespace is kept as given, and
        /// any other value, such as a JSON number or boolean, is written as its text.
        /// </summary>
        private static bool SetString(object @object, Action<object, object> setValue, object value)
        {
            var changed = true;
            if (value == default || string.IsNullOrEmpty(value.ToString()))
            {
                changed = false;
                value = default;
            }
            setValue(@object, value?.ToString());
            return changed;
        }

        /// <summary>
        /// Forma um valor de um objeto passando o nome da propriedade.
        /// </summary>
        /// <param name="object">Objeto que terá a propriedade setada.</param>
        /// <param name="propertyName">Nome da propriedade.</param>
        /// <param name="value">Valor que será atribuído na propriedade.</param>
        public static void BindData(object @object, string propertyName, object value)
        {
            // Every error ends in the empty catch, including a property name that matches nothing,
            // so this overload never throws.
            try
            {
                var type = @object?.GetType();
                if (type == default || string.IsNullOrWhiteSpace(propertyName))
                {
                    return;
                }
                var property = type.GetProperty(propertyName);
                if (property.CanWrite)
                {
                    SetValue(@object, property, value);
                }
            }
            catch { }
        }

        /// <summary>
        /// Forma um valor de um objeto passando o nome da propriedade.
        /// </summary>
        /// <param name="object">Objeto que terá a propriedade setada.</param>
        /// <param name="data">Json contendo o nome e valor da propriedade.</param>
        /// <param name="contractResolver">Contrato de propriedades.</param>
        public static void BindData(object @object, string data, IObjectContractResolver contractResolver)
        {
            // Null or empty JSON leaves the object untouched; the JSON must be an object at the
            // top level.
            if (!string.IsNullOrEmpty(data))
            {
                BindData(
                    @object,
                    JsonConvert.DeserializeObject<Dictionary<string, object>>(data),
                    contractResolver
                );
            }
        }

        /// <summary>
        /// Forma os valores das propriedades de um objeto.
        /// </summary>
        /// <param name="object">Objeto que terá as propriedades setadas.</param>
        /// <param name="valuesByProperty">Conjunto de valores por propriedade.</param>
        /// <param name="contractResolver">Contrato de propriedade.</param>
        public static void BindData(object @object, Dictionary<string, object> valuesByProperty, IObjectContractResolver contractResolver)
        {
            // This overload catches nothing: a null object or a key with no matching property
            // throws.
            var type = @object.GetType();
            foreach (var tuple in valuesByProperty)
            {
                // The resolver's mapping wins; without a resolver or a match, the key is used as
                // the property name.
                var jsonProperty = contractResolver?.GetProperty(tuple.Key);
                if (jsonProperty != default)
                {
                    SetValue(@object, jsonProperty, tuple.Value);
                }
                else
                {
                    var property = type.GetProperty(tuple.Key);
                    SetValue(@object, property, tuple.Value);
                }
            }
        }

        /// <summary>
        /// Forma um valor de uma propriedade.
        /// </summary>
        /// <param name="object">Objeto que terá a propriedade setada.</param>
        /// <param name="property">Propriedade que terá o valor setado.</param>
        /// <param name="value">Valor que será setado na propriedade.</param>
        /// <returns>Indica se o valor foi ou não setado em um objeto.</returns>
        public static bool SetValue(object @object, PropertyInfo property, object value) =>
            property.CanWrite && SetValue(@object, property.PropertyType, property.GetValue, property.SetValue, value);

        /// <summary>
        /// Forma um valor de uma propriedade.
        /// </summary>
        /// <param name="object">Objeto que terá a propriedade setada.</param>
        /// <param name="propertyType">Tipo da propriedade.</param>
        /// <param name="getValue">Função delegate para obter o valor da propriedade.</param>
        /// <param name="setValue">Ação delegate para setar o valor da propriedade.</param>
        /// <param name="value">Valor que será setado na propriedade.</param>
        /// <returns>Indica se o valor foi ou não setado em um objeto.</returns>
        public static bool SetValue(object @object, Type propertyType, Func<object, object> getValue, Action<object, object> setValue, object value) =>
            propertyType == typeof(string) ?
            SetString(@object, setValue, value) :
            SetGenericValue(@object, propertyType, getValue, setValue, value);
    }
}
