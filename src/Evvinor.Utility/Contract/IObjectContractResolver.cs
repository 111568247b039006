/*
 * Extends the Json.NET IContractResolver with lookups in both directions between minified and
 * original property names, a JsonProperty fetched by its minified name, and a string-to-string
 * description of referenced properties.
 */
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace Evvinor.Utility.Contract
{
    public interface IObjectContractResolver : IContractResolver
    {
        JsonProperty GetProperty(string minifiedName);

        string GetOriginalPropertyName(string minifiedName);

        string GetMinifiedPropertyName(string originalName);

        Dictionary<string, string> GetReferencedPropertiesDescription();
    }
}
