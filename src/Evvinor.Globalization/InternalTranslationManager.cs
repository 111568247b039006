/*
 * Exposes three resource descriptors, each reading a named resource set embedded in this assembly.
 * Each descriptor is built on the first read of its property and then reused.
 */
using System;
using System.Reflection;

namespace Evvinor.Globalization
{
    public static class InternalTranslationManager
    {
        public static ResourceDescriptor Exception => _rmException.Value;
        public static ResourceDescriptor Generic => _rmGeneric.Value;
        public static ResourceDescriptor Enumeration => _rmEnumeration.Value;

        private static ResourceDescriptor CreateDescriptor(string name) => new ResourceDescriptor(name, typeof(InternalTranslationManager).Assembly);

        /// <summary>
        /// Lazy defaults to thread-safe initialization, so concurrent first reads share one
        /// instance.
        /// </summary>
        private static readonly Lazy<ResourceDescriptor> _rmException = new Lazy<ResourceDescriptor>(() => CreateDescriptor("Evvinor.Globalization.Utility.Exception"));
        private static readonly Lazy<ResourceDescriptor> _rmGeneric = new Lazy<ResourceDescriptor>(() => CreateDescriptor("Evvinor.Globalization.Utility.Generic"));
        private static readonly Lazy<ResourceDescriptor> _rmEnumeration = new Lazy<ResourceDescriptor>(() => CreateDescriptor("Evvinor.Globalization.Utility.Enumeration"));
    }
}
