/*
 * Keeps the login token in a per-user file and trades it with the API for a new one. Login uses
 * the in-memory CurrentToken before the file and posts it to the token login endpoint. On success
 * it writes the returned token back to the file, so each successful login replaces the stored
 * token, while CurrentToken itself is left unchanged.
 */
using System;
using System.Threading.Tasks;
using Evvinor.Gemini.Utility.Model;
using Evvinor.Model.Gemini.TransferObject;
using Evvinor.Utility.Security.Utility;
using Evvinor.Utility.Web.Basic.Api;
namespace Evvinor.Gemini.Utility.Basic
{
    public static class LoginTokenHelper
    {
        private static readonly string _path = UserFileHelper.Instance.GetPath("AuthToken");

        public static byte[] CurrentToken { get; set; }

        public static byte[] Get() => FileHelper.Get(_path);

        public static void Save(byte[] token)  => FileHelper.Save(_path, token);

        public static void Delete() => FileHelper.Delete(_path);
        /// <summary>
        /// Swallows any exception from the delete, for callers that don't need to know whether the
        /// file could be removed.
        /// </summary>
        public static void TryDelete()
        {
            try
            {
                FileHelper.Delete(_path);
            }
            catch { }
        }

        public static async Task<LoginFromTokenResult> Login(ApiClient apiClient, WorkstationIdentification identification, bool silent = false)
        {
            var token = CurrentToken ?? Get();

            // Both null and an empty array count as having no token, and no request is sent.
            if (token == null || token.IsNullOrEmpty())
            {
                return LoginFromTokenResult.NoToken;
            }
            

            var loginResult = await apiClient.Post<byte[], TokenAuthenticationResponse>("Api/Auth/LoginFromToken", token, null, silent, false);
            if (loginResult != null && loginResult.Success)
            {
                var authenticationTokenResult = loginResult.Value;

                // The call itself can succeed with a rejected token, or with a token issued for a
                // different instance identifier than this workstation's. Either case returns
                // Failed and leaves the stored file as it was.
                if (!authenticationTokenResult.Success || authenticationTokenResult.InstanceIdentifier != identification.Identifier)
                {
                    return LoginFromTokenResult.Failed;
                }

                Save(authenticationTokenResult.Token);
                return LoginFromTokenResult.Success;

            }
            else
            {
                // A null response or a failed call is reported as InternalServerError, whatever
                // the actual cause.
                return LoginFromTokenResult.InternalServerError;
            }
        }
    }
}
