/*
 * Hashes a string, despite the Encrypt name, and returns the digest as uppercase hexadecimal. The
 * text is taken as UTF-16 little-endian bytes, so the output differs from hashing the UTF-8 bytes
 * of the same text.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Evvinor.Utility.Basic;
using Evvinor.Utility.Security.Utility;

namespace Evvinor.Utility.Security.Basic
{
	public static class EncryptionHelper
	{
		private static HashAlgorithm GetHash(AsymmetricEncryptionScheme scheme)
		{
			switch (scheme)
			{
				case AsymmetricEncryptionScheme.MD5: return new MD5CryptoServiceProvider();
				case AsymmetricEncryptionScheme.SHA1: return new SHA1CryptoServiceProvider();
				case AsymmetricEncryptionScheme.SHA256: return new SHA256Managed();
				case AsymmetricEncryptionScheme.SHA384: return new SHA384Managed();
				case AsymmetricEncryptionScheme.SHA512: return new SHA512Managed();
				// Any other scheme value throws NotImplementedException.
				default: throw new NotImplementedException();
			}
		}

		private static HashAlgorithm GetHashAlgorithm(AsymmetricEncryptionScheme scheme)
		{
			var hash = GetHash(scheme);
			hash.Initialize();
			return hash;
		}

		public static string Encrypt(string value, AsymmetricEncryptionScheme scheme)
		{
			var result = new StringBuilder();
            using (var hash = GetHashAlgorithm(scheme))
            {
				foreach (var @byte in hash.ComputeHash(Encoding.Unicode.GetBytes(value)))
				{
					// Two hex digits per byte: SHA256's 32 bytes give 64 characters, and MD5's 16
					// give 32.
					result.Append(@byte.ToString("X2"));
				}
			}
			return result.ToString();
		}
	}
}
