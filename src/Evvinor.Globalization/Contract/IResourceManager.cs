/*
 * Contract for string lookup by key, with an optional explicit culture.
 */
using System.Globalization;

namespace Evvinor.Globalization.Contract
{
    public interface IResourceManager
    {
        string GetString(string key);
        string GetString(string key, CultureInfo culture);
    }
}
