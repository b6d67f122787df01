/*
 * Hash draws a new 16-byte salt from the cryptographic random generator on every call, so the same
 * password gives a different string each time. It derives a 20-byte key with Rfc2898DeriveBytes
 * (HMAC-SHA1 by default) over 10000 iterations, then joins the iteration count with the two Base64
 * strings.
 */
using System;
using System.Security.Cryptography;

namespace SelfEvaluation.Helpers
{
    /// <summary>
    /// Hashes passwords with a random salt (PBKDF2), giving "iterations$salt$hash" in Base64.
    /// </summary>
    public static class SecurePasswordHasher
    {
        /// <summary>
        /// Base64 turns the 16 salt bytes into 24 characters and the 20 hash bytes into 28, so each
        /// result is 5 + 1 + 24 + 1 + 28 = 59 characters long.
        /// </summary>
        private const int SaltSize = 16;
        private const int HashSize = 20;
        private const int Iterations = 10000;

        public static string Hash(string password)
        {
            byte[] salt = new byte[SaltSize];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(salt);
            }

            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                byte[] hash = pbkdf2.GetBytes(HashSize);
                return string.Format("{0}${1}${2}", Iterations, Convert.ToBase64String(salt), Convert.ToBase64String(hash));
            }
        }
    }
}
