/*
 * Hashes passwords with PBKDF2 over SHA-256, using 10000 iterations and a 32-byte output, from the
 * password's UTF-8 bytes and a salt. A password is checked by deriving its hash again with the
 * stored salt and comparing the two in fixed time. The settings password keeps its salt and hash
 * in Config.
 */
using System.Security.Cryptography;
using System.Text;

namespace com.valtatia.ProofOfDelivery
{
    /// <summary>
    /// Salted password hashes for employees and for the settings password.
    /// </summary>
    internal static class Security
    {
        private const int HASH_ITERATIONS = 10000;
        private const int HASH_LENGTH = 32;

        public static byte[] GenerateSalt(int intLength)
        {
            // Returns cryptographically strong random bytes, as many as asked for.
            return RandomNumberGenerator.GetBytes(intLength);
        }

        public static byte[] GeneratePasswordHash(string strPassword, byte[] abytSalt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(strPassword), abytSalt, HASH_ITERATIONS, HashAlgorithmName.SHA256, HASH_LENGTH);
        }

        public static bool AuthenticatePassword(string strPassword, byte[] abytHash, byte[] abytSalt)
        {
            // Takes the same time whatever the contents of equal-length inputs, and gives false
            // when the lengths differ.
            return CryptographicOperations.FixedTimeEquals(GeneratePasswordHash(strPassword, abytSalt), abytHash);
        }

        public static void SetSettingsPassword(string strPassword)
        {
            // Each call makes a new 16-byte salt, so setting the same password twice stores two
            // different hashes.
            byte[] abytSalt = GenerateSalt(16);

            Config.SettingsPasswordSalt = abytSalt;
            Config.SettingsPasswordHash = GeneratePasswordHash(strPassword, abytSalt);
        }

        /// <summary>
        /// Until a settings password is stored, any entry is accepted.
        /// </summary>
        public static bool AuthenticateSettings(string strPassword)
        {
            byte[] abytHash = Config.SettingsPasswordHash;

            // A null hash short-circuits the check, so the salt is not read in that case.
            return abytHash == null || AuthenticatePassword(strPassword, abytHash, Config.SettingsPasswordSalt);
        }
    }
}
