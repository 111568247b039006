/*
 * Converts between the AwsRegionEndpoint enumeration and the SDK's RegionEndpoint values, and
 * chooses the region for the current call. The forward map is built once, on first use, by
 * reflecting over RegionEndpoint's public fields; the reverse map is then derived from it, so both
 * maps hold the same pairs. Get prefers the region on the execution context's authentication token
 * and otherwise uses the configured AwsConfig region.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Amazon;
using Evvinor.Utility.AWS.Model.Basic;
using Evvinor.Utility.AWS.Enumeration;
using Evvinor.Utility.Basic;

namespace Evvinor.Utility.AWS.Model.Utility
{
    /// <summary>
    /// Regions utility
    /// </summary>
    public static class RegionEndpointHelper
    {
        /// <summary>
        /// Lazy defers the reflection scan until the first lookup and, in its default mode, builds
        /// the dictionary only once even under concurrent first calls.
        /// </summary>
        private static readonly Lazy<Dictionary<AwsRegionEndpoint, RegionEndpoint>> _internalToExternal = new Lazy<Dictionary<AwsRegionEndpoint, RegionEndpoint>>(() => GetInternalToExternal());
        private static Dictionary<AwsRegionEndpoint, RegionEndpoint> GetInternalToExternal()
        {
            Dictionary<AwsRegionEndpoint, RegionEndpoint> result = new Dictionary<AwsRegionEndpoint, RegionEndpoint>();

            foreach (FieldInfo fieldInfo in typeof(RegionEndpoint).GetFields())
            {
                AwsRegionEndpoint region;
                // Only fields whose exact names parse as enum members are kept, so SDK regions
                // with no matching member are left out.
                if (Enum.TryParse(fieldInfo.Name, out region))
                {
                    result[region] = fieldInfo.GetValue(fieldInfo) as RegionEndpoint;
                }
            }
            return result;
        }

        /// <summary>
        /// Built from the forward map, so if two members ever pointed at the same endpoint, the
        /// last one enumerated would win.
        /// </summary>
        private static readonly Lazy<Dictionary<RegionEndpoint, AwsRegionEndpoint>> _externalToInternal = new Lazy<Dictionary<RegionEndpoint, AwsRegionEndpoint>>(() => GetExternalToInternal());
        private static Dictionary<RegionEndpoint, AwsRegionEndpoint> GetExternalToInternal()
        {
            Dictionary<RegionEndpoint, AwsRegionEndpoint> result = new Dictionary<RegionEndpoint, AwsRegionEndpoint>();
            foreach (KeyValuePair<AwsRegionEndpoint, RegionEndpoint> pair in _internalToExternal.Value)
            {
                result[pair.Value] = pair.Key;
            }
            return result;
        }

        /// <summary>
        /// Gets the region.
        /// </summary>
        /// <param name="region">The region.</param>
        public static RegionEndpoint From(AwsRegionEndpoint region)
        {
            RegionEndpoint externalRegion;
            // An enum value with no matching SDK field, such as a number cast to the enum, ends up
            // here.
            if (!_internalToExternal.Value.TryGetValue(region, out externalRegion))
            {
                throw new ArgumentException($"Invalid Region: {region}.");
            }
            return externalRegion;
        }

        /// <summary>
        /// Gets the region.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <returns></returns>
        public static AwsRegionEndpoint From(RegionEndpoint region)
        {
            AwsRegionEndpoint internalRegion;
            if (!_externalToInternal.Value.TryGetValue(region, out internalRegion))
            {
                throw new ArgumentException($"Invalid Region: {region}.");
            }
            return internalRegion;
        }

        /// <summary>
        /// Gets the specified AWS configuration.
        /// </summary>
        /// <param name="awsConfig">The AWS configuration.</param>
        /// <returns></returns>
        public static RegionEndpoint Get(AwsConfig awsConfig)
        {
            // A missing execution context yields a null token through the null-conditional, which
            // sends control to the configured default below.
            var authentication = DependencyManager.Resolver.GetService<Security.Contract.IExecutionContext>()?.AuthenticationToken;
            // IsDefined lets a token whose region is not a declared member fall back to the
            // configured region instead of throwing in From.
            if (authentication != null && Enum.IsDefined(typeof(AwsRegionEndpoint), authentication.AwsRegion))
            {
                return RegionEndpointHelper.From(authentication.AwsRegion);
            }
            // Default
            return awsConfig.Region;
        }

        /// <summary>
        /// Gets this instance.
        /// </summary>
        /// <returns></returns>
        public static RegionEndpoint Get() => Get(DependencyManager.Resolver.GetService<Basic.AwsConfig>());
    }
}
