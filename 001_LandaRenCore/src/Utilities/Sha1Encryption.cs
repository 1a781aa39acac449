/*
 * Hashes a string's ASCII bytes with SHA-1 (20-byte result) or SHA-256 (32-byte result); non-ASCII
 * characters are encoded as '?' first, so strings that differ only there hash the same.
 */
using System.Text;

namespace LandaRen.Core.Utilities
{
	public static class Sha1Encryption
	{
		public static byte[] GetHash(string input)
		{
			var encoding = new ASCIIEncoding();
			byte[] b = encoding.GetBytes(input);

			using var sha1 = new System.Security.Cryptography.SHA1Managed();
			return sha1.ComputeHash(b);
		}

		public static byte[] GetSha256Hash(string input)
		{
			var encoding = new ASCIIEncoding();
			byte[] b = encoding.GetBytes(input);

			using var sha256 = new System.Security.Cryptography.SHA256Managed();
			return sha256.ComputeHash(b);
		}
	}
}
