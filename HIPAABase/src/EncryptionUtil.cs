using System;
using System.Security.Cryptography;
using System.Text;

namespace HIPAABase
{
    /// <summary>
    /// Turns setting values into their stored, machine-protected form and back.
    /// </summary>
    public static class EncryptionUtil
    {
        /// <summary>
        /// Returns the stored form of value.
        /// </summary>
        public static string SetEncryptedString(string value)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.LocalMachine));
        }

        /// <summary>
        /// Returns the value a stored form holds; an empty setting stays empty.
        /// </summary>
        public static string GetEncryptedString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.LocalMachine));
        }
    }
}
