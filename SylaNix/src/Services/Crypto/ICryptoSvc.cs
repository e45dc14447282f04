/*
 * Contract for encrypting and decrypting SecureString values as strings, and for converting
 * between plain and secure strings.
 */
using System.Security;

namespace SylaNix.Services.Crypto {
    public interface ICryptoSvc {
        SecureString DecryptString(string encryptedData);
        string EncryptString(SecureString input);
        string ToInsecureString(SecureString input);
        SecureString ToSecureString(string input);
    }
}
