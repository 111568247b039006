using Amazon;
using Amazon.Runtime;

namespace Evvinor.Utility.AWS.Model.Basic
{
    /// <summary>
    /// AWS Config
    /// </summary>
    public sealed class AwsConfig
    {
        /// <summary>
        /// Gets or sets the credentials.
        /// </summary>
        /// <value>
        /// The credentials.
        /// </value>
        public BasicAWSCredentials Credentials { get; set; }

        /// <summary>
        /// Gets or sets the region.
        /// </summary>
        /// <value>
        /// The region.
        /// </value>
        public RegionEndpoint Region { get; set; }
    }
}
