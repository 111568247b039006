using System.Linq;
using Evvinor.Unidanfe.Configurations;

namespace Evvinor.Unidanfe.Adapter
{
    internal class ConfigurationAdapter
    {
        public static UnidanfeConfiguration Adapt(UnidanfeConfiguration_Interop source)
        {
            var target = new UnidanfeConfiguration();
            // Only writable target properties are filled; each one must have a source property of
            // the same name, otherwise the dictionary lookup throws KeyNotFoundException.
            var properties = target.GetType().GetProperties().Where(w => w.CanWrite);
            var sourceType = source.GetType();
            var sourceProperties = sourceType.GetProperties().ToDictionary(p => p.Name);

            foreach (var pi in properties)
            {
                var sourceProperty = sourceProperties[pi.Name];
                var value = sourceProperty.GetValue(source);
                // Values are converted to the target type, so a failed conversion leaves null
                // instead of the target's default.
                pi.SetValue(target, AdapterHelper.ChangeType(value, pi.PropertyType));
            }

            return target;
        }
    }
}
