/*
 * Credential, key and token models for authentication. SecretKey holds a password,
 * BasicCredentials adds user details, and LoginRequest and ApiUserCredentials extend those.
 * AuthenticationKey names a caller's sign-in and AuthenticationToken holds the stored session
 * data. Both serialize with single-letter JSON names, so changing a letter stops tokens already
 * stored from reading back into that property.
 */
using Newtonsoft.Json;
using System;
using Evvinor.Utility.AWS.Enumeration;

namespace Evvinor.Utility.Security.Utility
{
	public sealed class ApiUserCredentials : BasicCredentials
	{
        public string Version { get; set; }
        public string InstanceIdentifier { get; set; }
    }

    public class AuthenticatedUserDetails
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Contractor { get; set; }
    }

    public sealed class AuthenticationKey
	{
		[JsonProperty("A")]
		public Int64 UserID { get; set; }

		[JsonProperty("B")]
		public Guid Identifier { get; set; }

		[JsonProperty("C")]
		public string Product { get; set; }

		[JsonProperty("D")]
		public string TenantIdentifier { get; set; }

        /// <summary>
        /// Leaves out the identifier, so every sign-in of one user for a product and tenant shares
        /// a key. Example: Product crm, tenant t1 and user 42 give AUTH_crm_t1_42; a blank tenant
        /// gives AUTH_crm_42.
        /// </summary>
        public string GetUserKey()
        {
			return string.Format("AUTH_{0}{1}_{2}", 
				Product, 
				string.IsNullOrWhiteSpace(TenantIdentifier) ? null : ("_" + TenantIdentifier), 
				UserID);
        }
    }

	public class AuthenticationToken
	{
		[JsonProperty("A")]
		public Guid Key { get; set; }

		[JsonProperty("B")]
		public Int64 UserID { get; set; }

		[JsonProperty("C")]
		public string Contract { get; set; }

		[JsonProperty("D")]
		public string TenantIdentifier { get; set; }

		[JsonProperty("E")]
		public UserPrerogatives? Prerogatives { get; set; }

        [JsonProperty("F")]
        public string CultureName { get; set; }

        [JsonProperty("G")]
        public AwsRegionEndpoint AwsRegion { get; set; }

        /// <summary>
        /// True for the Administrator or DeputyAdministrator prerogative; the method below also
        /// accepts Deployment.
        /// </summary>
        public bool IsAdministrator()
        {
            return Basic.AuthenticationHelper.HasAtLeastOnePrerogative(this, UserPrerogatives.Administrator, UserPrerogatives.DeputyAdministrator);
        }

        public bool IsAdministratorOrDeployment()
        {
            return IsAdministrator() || Basic.AuthenticationHelper.HasAtLeastOnePrerogative(this, UserPrerogatives.Deployment);
        }
    }

    public class BasicCredentials : SecretKey
    {
        public string CompanyCNPJ { get; set; }
        public bool RememberMe { get; set; }
        public string UserName { get; set; }
        public bool UseTouchID { get; set; }
    }

    public class LoginRequest : BasicCredentials
    {
        public string CultureName { get; set; }
    }

    public class SecretKey
    {
        public string Password { get; set; }
    }

	public sealed class TokenAuthenticationResponse
	{
		public bool Success { get; set; }
		public string InstanceIdentifier { get; set; }
		public byte[] Token { get; set; }
	}
}
