using System.Collections.Generic;

namespace Evvinor.Utility.AWS.Model.Basic
{
    /// <summary>
    /// Permission for AWS.
    /// </summary>
    /// <remarks>
    /// Model from https://docs.aws.amazon.com/IAM/latest/UserGuide/reference_policies_elements.html
    /// </remarks>
    public class Permission
    {
        /// <summary>
        /// List of permission statements
        /// </summary>
        public List<PermissionStatement> Statement { get; set; }
    }
}
