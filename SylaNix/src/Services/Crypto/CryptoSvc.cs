using NLog;

using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;

using SylaNix.Services.Crypto.Types;

namespace SylaNix.Services.Crypto
{
	/// <summary>
	/// Uses Windows DPAPI with CurrentUser scope. Only the same Windows account, with the same
	/// entropy, can decrypt.
	/// </summary>
	internal class CryptoSvc : ICryptoSvc
    {
        private static readonly Logger
            Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// ctor stuff - empty
        /// </summary>
        public CryptoSvc()
        {
        }
        /// <summary>
        /// Secure string to encrypted base64 string
        /// </summary>
        /// <param name="input">secure string to be encrypted</param>
        /// <returns>encrypted string</returns>
        public string EncryptString(SecureString input)
        {
            // The plaintext passes through a managed string and is encrypted as UTF-16 bytes, the
            // same encoding DecryptString uses.
            return Convert.ToBase64String(
                ProtectedData.Protect(Encoding.Unicode.GetBytes(ToInsecureString(input)),Const.Entropy,
                    DataProtectionScope.CurrentUser));
        }
        /// <summary>
        /// Encrypted base64 string to decrypted secure string
        /// </summary>
        /// <param name="encryptedData">encrypted string</param>
        /// <returns>decrypted secure string</returns>
        public SecureString DecryptString(string encryptedData)
        {
            try
            {
                // Any failure, such as bad base64, another user, or different entropy, returns an
                // empty SecureString. That result looks the same as an empty secret.
                byte[] decryptedData = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    Const.Entropy,
                    DataProtectionScope.CurrentUser);
                return ToSecureString(Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                return new SecureString();
            }
        }
        /// <summary>
        /// Converts a string to a secure string
        /// </summary>
        /// <param name="input">the string to be converted</param>
        /// <returns>a secure string</returns>
        public SecureString ToSecureString(string input)
        {
            var secure = new SecureString();
            for (int i = 0; i < input.Length; i++)
            {
                secure.AppendChar(input[i]);
            }
            // Read-only once built, so callers cannot append to it.
            secure.MakeReadOnly();
            return secure;
        }
        /// <summary>
        /// Converts a secure string to a string
        /// </summary>
        /// <param name="input">secure string to be converted to a standard string</param>
        public string ToInsecureString(SecureString input)
        {
            string returnValue = string.Empty;
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                returnValue = Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // Zeroes and frees the unmanaged BSTR copy. The returned managed string is not
                // zeroed.
                Marshal.ZeroFreeBSTR(ptr);
            }
            return returnValue;
        }
    }
}
