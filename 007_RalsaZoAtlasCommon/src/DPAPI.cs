/*
 * Protects strings for the current Windows user with DPAPI. UTF-8 bytes are protected with
 * optional entropy and returned as Base64, and decryption reverses these steps with the same
 * entropy, so text encrypted by one user cannot be decrypted by another.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common
{
    /// <summary>
    /// Windows data protection (DPAPI) of strings: the cipher text is Base64.
    /// </summary>
    public static class DPAPI
    {
        public enum KeyType
        {
            UserKey
        }

        public static string Encrypt(string plainText)
        {
            return Encrypt(KeyType.UserKey, plainText, Constants.STR_DPAPI_ENTROPY);
        }

        public static string Encrypt(KeyType keyType, string plainText, string entropy)
        {
            // A null plain text is protected as empty, so it decrypts to an empty string, not
            // null.
            byte[] cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText ?? string.Empty), Entropy(entropy), DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(cipher);
        }

        public static string Decrypt(string cipherText)
        {
            return Decrypt(cipherText, Constants.STR_DPAPI_ENTROPY, out _);
        }

        /// <summary>
        /// <paramref name="description"/> is always empty: ProtectedData keeps none.
        /// </summary>
        public static string Decrypt(string cipherText, string entropy, out string description)
        {
            description = string.Empty;
            byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(cipherText), Entropy(entropy), DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plain);
        }

        private static byte[] Entropy(string entropy)
        {
            // Null or empty entropy passes null, meaning no entropy, and decryption must then use
            // none as well.
            return string.IsNullOrEmpty(entropy) ? null : Encoding.UTF8.GetBytes(entropy);
        }
    }
}
