using Evvinor.Utility.Security.Utility;

namespace Evvinor.Utility.Security.Basic
{
    /// <summary>
    /// Class helper para validação do Token em relação aos previlégios do token.
    /// </summary>
    public static class AuthenticationHelper
    {
        #region Public Methods

        /// <summary>
        /// Validação se ao menos um dos Previlégios passados, 
        /// bate com alguns previlégios do Request.
        /// </summary>
        /// <param name="authenticationToken">Token de Autenticação</param>
        /// <param name="prerogatives">Previlégios</param>
        public static bool HasAtLeastOnePrerogative(this AuthenticationToken authenticationToken, params UserPrerogatives[] prerogatives)
        {
            // A missing token or missing Prerogatives denies access rather than throwing.
            if (authenticationToken?.Prerogatives is null
                || prerogatives.IsNullOrEmpty())
            {
                return false;
            }

            foreach (var prerogative in prerogatives)
            {
                // HasFlag needs every bit of the requested value, so a combined flag passes only
                // if all its bits are held, and a zero value always passes.
                if (authenticationToken.Prerogatives.Value.HasFlag(prerogative))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion Public Methods
    }
}
