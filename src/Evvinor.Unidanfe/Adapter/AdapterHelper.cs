/*
 * Converts loosely typed values, such as the object-typed settings received over COM, into a
 * requested type, and returns null instead of throwing when a value can't be read. ChangeType
 * tests the target type in a fixed order: string, int, bool, enum, List<>, TimeSpan, DateTime,
 * then a TypeDescriptor converter, then Convert.ChangeType. Lists are converted element by element
 * through ChangeType itself, and the private helpers parse the value's ToString text.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Evvinor.Unidanfe.Adapter
{
    internal static class AdapterHelper
    {
        /// <summary>
        /// True for an enum and for a Nullable&lt;T&gt; whose argument is an enum, so ChangeType
        /// sends both to its enum branch.
        /// </summary>
        private static bool IsEnum(Type type)
        {
            if (type.IsEnum)
            {
                return true;
            }
            else
            {
                return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>) && type.GetGenericArguments()[0].IsEnum;
            }
        }

        /// <summary>
        /// Blank or null input gives null; otherwise bool.TryParse decides, so "true" and "FALSE"
        /// parse but "1" or "yes" give null.
        /// </summary>
        private static bool? ToBoolean(object value)
        {
            if (string.IsNullOrWhiteSpace(value?.ToString()))
            {
                return null;
            }
            else
            {
                try
                {
                    if (!bool.TryParse(value.ToString(), out var booleanValue))
                    {
                        return null;
                    }

                    return booleanValue;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Parses the ToString text, so 7 and "7" both give 7, while "7.5" gives null; a null value
        /// throws inside and is caught as null.
        /// </summary>
        private static int? ToInt(object value)
        {
            try
            {
                if (!int.TryParse(value.ToString(), out var intValue))
                {
                    return null;
                }

                return intValue;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Failures give null even for non-nullable targets, so callers must accept null where a
        /// value type was requested.
        /// </summary>
        internal static object ChangeType(object value, Type conversionType)
        {
            try
            {
                if (value is null)
                {
                    return null;
                }

                if (conversionType == typeof(string))
                {
                    return value.ToString();
                }
                else if (conversionType == typeof(int) || conversionType == typeof(int?))
                {
                    return ToInt(value);
                }
                else if (conversionType == typeof(bool) || conversionType == typeof(bool?))
                {
                    return ToBoolean(value);
                }
                else if (IsEnum(conversionType))
                {
                    // Enum codes arrive as numbers or numeric text, such as "2", and are matched
                    // against the enum's member values.
                    var intValue = ToInt(value);
                    if (intValue is null)
                    {
                        return null;
                    }

                    // Cast<int> assumes the enum is backed by int. If no member equals the number,
                    // FirstOrDefault returns 0, so an undefined code such as 99 quietly becomes
                    // the member with value 0.
                    // A Nullable<enum> is read through its enum type, and the number is returned as
                    // that enum so it can be set on either kind of property.
                    var enumType = Nullable.GetUnderlyingType(conversionType) ?? conversionType;
                    var enumValue = Enum.GetValues(enumType).Cast<int>().Where(memberValue => memberValue == intValue).FirstOrDefault();
                    return Enum.ToObject(enumType, enumValue);
                }
                else if (conversionType.IsGenericType && conversionType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                {
                    try
                    {
                        // Fills a new list of the requested type through its Add method,
                        // converting each element to the item type; a value that isn't IEnumerable
                        // throws in the foreach and gives null. A string is IEnumerable, so "ab"
                        // into List<string> becomes "a" and "b".
                        var listDestino = Activator.CreateInstance(conversionType);
                        var addMethod = listDestino.GetType().GetMethod("Add");

                        foreach (var item in value as IEnumerable)
                        {
                            addMethod.Invoke(listDestino, new[] { AdapterHelper.ChangeType(item, conversionType.GetGenericArguments()[0]) });
                        }
                        return listDestino;
                    }
                    catch
                    {
                        return null;
                    }
                }
                else if (conversionType == typeof(TimeSpan) || conversionType == typeof(TimeSpan?))
                {
                    // TimeSpan and DateTime text is parsed with the current culture's formats, and
                    // unparsable text gives null.
                    if (!TimeSpan.TryParse(value.ToString(), out var timeSpan))
                    {
                        return null;
                    }
                    else
                    {
                        return timeSpan;
                    }
                }
                else if (conversionType == typeof(DateTime) || conversionType == typeof(DateTime?))
                {
                    if (!DateTime.TryParse(value.ToString(), out var dateTime))
                    {
                        return null;
                    }
                    else
                    {
                        return dateTime;
                    }
                }

                // Other types try their TypeDescriptor converter first; a converter that accepts
                // the source type but fails on the value gives null rather than falling through.
                var converter = TypeDescriptor.GetConverter(conversionType);
                if (converter?.CanConvertFrom(value.GetType()) == true)
                {
                    try
                    {
                        return converter.ConvertFrom(value);
                    }
                    catch
                    {
                        return null;
                    }
                }

                // Convert.ChangeType throws for values that aren't IConvertible or don't fit the
                // target, which lands in the catch below.
                return Convert.ChangeType(value, conversionType);
            }
            catch
            {
                // After a throw, the converter is tried once more, and anything it can't handle
                // ends as null.
                var converter = TypeDescriptor.GetConverter(conversionType);
                if (converter?.CanConvertFrom(value.GetType()) == true)
                {
                    try
                    {
                        return converter.ConvertFrom(value);
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }
    }
}
