namespace Evvinor.Utility.AWS.Model.Basic
{
    /// <summary>
    /// Permission statement for Permission class.
    /// </summary>
    public class PermissionStatement
    {
        /// <summary>
        /// Gets or sets the action(s)
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public string[] Action { get; set; }
        /// <summary>
        /// Gets or sets the effect.
        /// </summary>
        /// <value>
        /// The effect.
        /// </value>
        public string Effect { get; set; }

        /// <summary>
        /// Gets or sets the resource.
        /// </summary>
        /// <value>
        /// The resource.
        /// </value>
        public string Resource { get; set; }
    }
}
