namespace Evvinor.Model.Enum
{
    /// <summary>
    /// Tipo de permissão para acesso de endpoints.
    /// </summary>
    public enum PermissionType : byte
    {
        /// <summary>
        /// Permite o acesso.
        /// </summary>
        Allow = 1,

        /// <summary>
        /// Nega o acesso.
        /// </summary>
        Deny = 2,

        /// <summary>
        /// Sem acesso (o mesmo que <see cref="Deny"/>).
        /// </summary>
        NotHaveAccess = Deny,
    }
}
