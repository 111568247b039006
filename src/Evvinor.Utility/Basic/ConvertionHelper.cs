/*
 * Converts loosely typed input, such as strings, JSON tokens and JSON objects, into a requested
 * .NET type. The public Convert unwraps Nullable targets and delegates to the private Convert.
 * That method tries, in order: pass-through for values already of the target type, parsing of
 * decimal, double and float with the current UI culture, JSON deserialization for list targets
 * given as text, JArray conversion, a date-shape check, the type's TypeDescriptor converter, and
 * finally Convert.ChangeType. Overflow and format failures surface as BasicException; the JObject
 * overload merges JSON properties into a string dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evvinor.Exceptions;

namespace Evvinor.Utility.Basic
{
    public static class ConvertionHelper
    {
        /// <summary>
        /// Copies the original entries, then lets each JSON property add or overwrite its key,
        /// converting the value text to TValue. Example: original {a:"1"} plus JSON
        /// {"a":"2","b":"3"} gives {a:"2", b:"3"}. Returns null instead of an empty dictionary, and
        /// when both inputs are null.
        /// </summary>
        private static IDictionary<String, TValue> ExtractDicionary<TValue>(JObject value, IDictionary<string, TValue> original)
        {
            if (value == null && original == null) { return null; }
            var dictionary = original.IsNullOrEmpty() ? new Dictionary<string, TValue>() : new Dictionary<string, TValue>(original);
            if (value != null)
            {
                var innerType = typeof(TValue);
                foreach (var item in value.Children().Select(x => x.Value<JProperty>()))
                {
                    dictionary[item.Name] = (TValue)Convert(item.Value.ToString(), innerType);
                }
            }
            return dictionary.IsNullOrEmpty() ? null : dictionary;
        }

        /// <summary>
        /// For DateTime only, the value split on the UI culture's date separator must have three
        /// parts whose lengths match the short date pattern. With "dd/MM/yyyy", "01/05/2020"
        /// passes, while "1/5/2020" or "01/05/2020 10:00" throw FormatException, which the public
        /// Convert turns into BasicException.
        /// </summary>
        private static void Validate(Object @object, TypeCode typeCode)
        {
            if (typeCode != TypeCode.DateTime) { return; }

            var padrao = CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern;
            char separator = CultureInfo.CurrentUICulture.DateTimeFormat.DateSeparator[0];

            String[] partesPadrao = padrao.Split(separator);
            String[] partesValor = @object.ToString().Split(separator);

            if (partesValor.Length != 3 || partesValor[0].Length != partesPadrao[0].Length || partesValor[1].Length != partesPadrao[1].Length || partesValor[2].Length != partesPadrao[2].Length)
            {
                throw new FormatException();
            }
        }

        private static object Convert(object @object, Type type, Type innerType)
        {
            if (@object == null) { return null; }
            if (@object != null && @object.GetType() == innerType) { return @object; }

            var typeCode = Type.GetTypeCode(innerType);
            if (typeCode == TypeCode.Decimal) { return System.Convert.ToDecimal(@object, CultureInfo.CurrentUICulture); }
            if (typeCode == TypeCode.Double) { return System.Convert.ToDouble(@object, CultureInfo.CurrentUICulture); }
            if (typeCode == TypeCode.Single) { return System.Convert.ToSingle(@object, CultureInfo.CurrentUICulture); }
            if (typeCode == TypeCode.Object)
            {
                var jsonString = @object as string;
                // Only list-assignable targets given as JSON text are deserialized; other object
                // targets fall through to the converters below.
                if (jsonString != null && typeof(IList).IsAssignableFrom(innerType))
                {
                    return JsonConvert.DeserializeObject(jsonString, innerType);
                }
            }

            var jsonArray = @object as JArray;
            if (jsonArray != null) { return jsonArray.ToObject(innerType); }

            Validate(@object, typeCode);

            // The converter is looked up for the declared type, which may be Nullable, while
            // ChangeType gets the underlying type, since ChangeType cannot target Nullable.
            var converter = TypeDescriptor.GetConverter(type);
            if (converter != null && converter.CanConvertFrom(@object.GetType()))
            {
                return converter.ConvertFrom(@object);
            }
            return System.Convert.ChangeType(@object, innerType);
        }

        /// <summary>
        /// Reads the public MinValue or MaxValue field, using the underlying integer type for
        /// enums, e.g. Int32 gives -2147483648 and 2147483647; a type without such a field yields
        /// its default instance.
        /// </summary>
        public static object GetValue(Type type, Limit limit)
        {
            if (type.IsEnum) { type = type.GetEnumUnderlyingType(); }
            var field = type.GetField(limit == Limit.Minimum ? "MinValue" : "MaxValue");
            return (field != null) ? field.GetValue(type) : Activator.CreateInstance(type);
        }

        /// <summary>
        /// Only targets assignable to IDictionary&lt;string,string&gt; are supported; an original
        /// of another dictionary type is treated as absent.
        /// </summary>
        public static Object Convert(JObject value, IDictionary original, Type type)
        {
            if (typeof(IDictionary<String, String>).IsAssignableFrom(type))
            {
                return ExtractDicionary(value, original as IDictionary<string, string>);
            }
            throw new Exception("Não é possível converter o dicionário pois o tipo não foi previsto.");
        }

        /// <summary>
        /// Nullable targets convert to their underlying type, and a null input stays null. Overflow
        /// and format errors, also those the type converter wraps in another exception, are rethrown
        /// as BasicException naming the value and type, and overflow also reports the type's range.
        /// </summary>
        public static Object Convert(object @object, Type type)
        {
            var innerType = Nullable.GetUnderlyingType(type) ?? type;

            try
            {
                return Convert(@object, type, innerType);
            }
            catch (Exception ex) when (ex is OverflowException || ex.InnerException is OverflowException)
            {
                throw new BasicException("O valor '{0}' não é válido para o tipo '{1}'. Valor deve estar entre {2} e {3}.", @object, innerType.Name, GetValue(innerType, Limit.Minimum), GetValue(innerType, Limit.Maximum));
            }
            catch (Exception ex) when (ex is FormatException || ex.InnerException is FormatException)
            {
                throw new BasicException("O valor '{0}' não é válido para o tipo '{1}'", @object, innerType.Name);
            }
        }
    }
}
