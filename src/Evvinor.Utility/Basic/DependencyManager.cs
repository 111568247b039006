/*
 * Process-wide service resolver; it must be assigned before any class here calls GetService.
 */
using Evvinor.Utility.Contract;

namespace Evvinor.Utility.Basic
{
    public static class DependencyManager
    {
        public static IDependencyResolver Resolver { get; set; }
    }
}
