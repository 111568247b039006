/*
 * Gives callers eight fixed resource descriptors, each built on first use from a resource name
 * plus the assembly that defines TranslationManager. Each public property reads the Value of its
 * own Lazy field, and that field's factory goes through CreateDescriptor, so all eight are created
 * the same way. The descriptors are built independently of one another, and no call order is
 * required.
 */
using System;

namespace Evvinor.Globalization.Gemini.Basic
{
    /// <summary>
    /// Static wrapper class for the translation management resources.
    /// </summary>
    public static class TranslationManager
    {
        /// <summary>
        /// Gets the "Application" resource descriptor.
        /// </summary>
        public static ResourceDescriptor Application
        {
            get
            {
                // The first read runs the factory and caches the descriptor. Every later read,
                // including those through this property, returns that same instance. The other
                // seven properties follow this pattern with their own fields.
                return _rmApplication.Value;
            }
        }

        /// <summary>
        /// Gets the "Element" resource descriptor.
        /// </summary>
        public static ResourceDescriptor Element
        {
            get
            {
                return _rmElement.Value;
            }
        }

        /// <summary>
        /// Gets the "Entity" resource descriptor.
        /// </summary>
        public static ResourceDescriptor Entity
        {
            get
            {
                return _rmEntity.Value;
            }
        }

        /// <summary>
        /// Gets the "Enumeration" resource descriptor.
        /// </summary>
        public static ResourceDescriptor Enumeration
        {
            get
            {
                return _rmEnumeration.Value;
            }
        }

        /// <summary>
        /// Gets the "Exception" resource descriptor.
        /// </summary>
        public static ResourceDescriptor Exception
        {
            get
            {
                return _rmException.Value;
            }
        }

        /// <summary>
        /// Gets the "Generic" resource descriptor.
        /// </summary>
        public static ResourceDescriptor Generic
        {
            get
            {
                return _rmGeneric.Value;
            }
        }

        /// <summary>
        /// Gets the "Message" resource descriptor.
        /// </summary>
        public static ResourceDescriptor Message
        {
            get
            {
                return _rmMessage.Value;
            }
        }

        /// <summary>
        /// Gets the "Property" resource descriptor.
        /// </summary>
        public static ResourceDescriptor Property
        {
            get
            {
                return _rmProperty.Value;
            }
        }

        private static ResourceDescriptor CreateDescriptor(string name)
        {
            // Uses the assembly that defines TranslationManager rather than the calling assembly.
            // As a result, every descriptor is tied to one assembly whichever code asks for it.
            return new ResourceDescriptor(name, typeof(TranslationManager).Assembly);
        }

        #region RESOURCES

        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory uses the ExecutionAndPublication thread-safety
        /// mode. The descriptor is therefore created at most once, even when several threads read
        /// the property concurrently. If CreateDescriptor throws, the exception is cached and
        /// thrown again on every later read.
        /// </summary>
        private static readonly Lazy<ResourceDescriptor> _rmApplication = new Lazy<ResourceDescriptor>(() => CreateDescriptor("Evvinor.Globalization.Gemini.Utility.Application"));
        private static readonly Lazy<ResourceDescriptor> _rmElement = new Lazy<ResourceDescriptor>(() => CreateDescriptor("Evvinor.Globalization.Gemini.Utility.Element"));
        private static readonly Lazy<ResourceDescriptor> _rmEntity = new Lazy<ResourceDescriptor>(() => CreateDescriptor("Evvinor.Globalization.Gemini.Utility.Entity"));
        private static readonly Lazy<ResourceDescriptor> _rmEnumeration = new Lazy<ResourceDescriptor>(() => CreateDescriptor("Evvinor.Globalization.Gemini.Utility.Enumeration"));
        private static readonly Lazy<ResourceDescriptor> _rmException = new Lazy<ResourceDescriptor>(() => CreateDescriptor("Evvinor.Globalization.Gemini.Utility.Exception"));
        private static readonly Lazy<ResourceDescriptor> _rmGeneric = new Lazy<ResourceDescriptor>(() => CreateDescriptor("Evvinor.Globalization.Gemini.Utility.Generic"));
        private static readonly Lazy<ResourceDescriptor> _rmMessage = new Lazy<ResourceDescriptor>(() => CreateDescriptor("Evvinor.Globalization.Gemini.Utility.Message"));
        /// <summary>
        /// Each property resolves only through the fixed name in its own field. Editing one of
        /// these strings changes what that property points to and leaves the other seven unchanged.
        /// </summary>
        private static readonly Lazy<ResourceDescriptor> _rmProperty = new Lazy<ResourceDescriptor>(() => CreateDescriptor("Evvinor.Globalization.Gemini.Utility.Property"));

        #endregion
    }
}
