/*
 * Wraps a ResourceManager for one base name and looks up strings in a culture picked by a static
 * callback, falling back to a default and then to the key.
 */
using System;
using System.Globalization;
using System.Resources;

namespace Evvinor.Globalization
{
    public class ResourceDescriptor
    {

        /// <summary>
        /// Shared by every instance; if unset, the null culture makes ResourceManager use the
        /// current UI culture.
        /// </summary>
        public static Func<CultureInfo> GetCulture { get; set; }

        private readonly string _baseName;
        private readonly ResourceManager _resourceManager;

         public ResourceDescriptor(string baseName, ResourceManager resourceManager)
        {
            _baseName = baseName;
            _resourceManager = resourceManager;
        }

        public ResourceDescriptor(string baseName, System.Reflection.Assembly assembly)
        {
            _baseName = baseName;
            _resourceManager = new ResourceManager(baseName, assembly);
        }

        public string Get(string name)
        {
            CultureInfo culture = GetCulture?.Invoke();
            return _resourceManager?.GetString(name, culture);
        }

        public string GetString(string name, string defaultMessage = null)
        {
            // A missing "Title" with no default returns "Title".
            return Get(name) ?? defaultMessage ?? name;
        }
    }
}
