/*
 * Wraps one arbitrary value as token details in a mutable struct.
 */
namespace Evvinor.Utility.Security.Utility
{
    public struct TokenDetails
    {
        /// <summary>
        /// Typed as object, so it accepts any value, including null.
        /// </summary>
        public object Details { get; set; }
    }
}
