/*
 * Copies a COM-facing configuration, whose settings are mostly loosely typed objects, into a
 * UnidanfeConfiguration by matching property names through reflection and converting each value
 * with AdapterHelper.ChangeType.
 */
using System.Linq;
using Evvinor.Unidanfe.Configurations;

namespace Evvinor.Unidanfe.Adapter
{
    internal class ConfigurationAdapter
    {
        public static UnidanfeConfiguration Adapt(UnidanfeConfiguration_Interop source)
        {
            var target = new UnidanfeConfiguration();
            // Only writable target properties are filled; those without a source property of the
            // same name keep their defaults.
            var properties = target.GetType().GetProperties().Where(w => w.CanWrite);
            var sourceProperties = source.GetType().GetProperties().ToDictionary(p => p.Name);

            foreach (var pi in properties)
            {
                if (!sourceProperties.TryGetValue(pi.Name, out var sourceProperty))
                {
                    continue;
                }

                var value = sourceProperty.GetValue(source);
                // A failed conversion comes back as null; on a value-type property, reflection
                // then stores that type's default.
                pi.SetValue(target, AdapterHelper.ChangeType(value, pi.PropertyType));
            }

            return target;
        }
    }
}
