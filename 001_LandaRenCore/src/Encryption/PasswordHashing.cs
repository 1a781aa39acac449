namespace LandaRen.Core.Encryption
{
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// This class shows password hashing
    /// </summary>
    public static class PasswordHashing
    {
        /// <summary>
        /// Generate a new Salt using Random Number Generator Service Provider
        /// </summary>
        /// <returns>byte array for Salt</returns>
        public static byte[] GenerateSalt()
        {
#pragma warning disable S2053 // Use cryptographic salt.  This is a false positive.
            using (var rng = new RNGCryptoServiceProvider())
#pragma warning restore S2053 // Use cryptographic salt.
            {
                // 32 random bytes per call, so two hashes of the same password differ unless the
                // salt is stored and reused.
                var salt = new byte[32];
                rng.GetBytes(salt);
                return salt;
            }
        }

        /// <summary>
        /// generates a hashed password using Salt and Number of round password hasher goes
        /// </summary>
        /// <param name="itemToHash">the password to hash</param>
        /// <param name="salt">salt</param>
        /// <param name="numberOfRounds">the number of rounds password hasher goes. The more number of rounds, the better security</param>
        /// <returns>returns hashed password</returns>
        public static byte[] HashPassword(byte[] itemToHash, byte[] salt, int numberOfRounds)
        {
            // Create Rfc2898DeriverdBytes for intial password
            using (var rfc2898 = new Rfc2898DeriveBytes(itemToHash, salt, numberOfRounds))
            {
                // The same password, salt and round count always give the same 32 bytes, so salt
                // and rounds must be kept with the hash. A salt shorter than 8 bytes or fewer than
                // 1 round throws.
                return rfc2898.GetBytes(32);
            }
        }

        /// <summary>
        /// hashes the password. Advanced encryption which could make it more difficult to decipher
        /// </summary>
        /// <param name="itemToHash">The item (password) to hash</param>
        /// <returns>hashed password</returns>
        public static byte[] SmartHashPassword(byte[] itemToHash)
        {
            var salt = GenerateSalt();
            var iterations = 10000;

            // account for 2 years of potential advancements in computing power for current year
            iterations *= (DateTime.Now.Year - 2014) * 2;
            // The round count follows the clock's year: each further year adds 20000 rounds, so
            // the cost grows over time.
            using (var rfc2898 = new Rfc2898DeriveBytes(itemToHash, salt, iterations))
            {
                return rfc2898.GetBytes(32);
            }                       
        }
    }
}
