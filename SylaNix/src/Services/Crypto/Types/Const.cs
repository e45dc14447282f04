using System.Text;

namespace SylaNix.Services.Crypto.Types
{
	/// <summary>
	/// Entropy is used by both Protect and Unprotect. Changing it makes data already stored
	/// impossible to decrypt.
	/// </summary>
	internal class Const
    {
        /// <summary>
        /// ctor - empty
        /// </summary>
        public Const()
        {
        }
        /// <summary>
        /// Additional entropy for encryption
        /// </summary>
        public static readonly byte[] Entropy = Encoding.Unicode.GetBytes("{ENTROPY-PLACEHOLDER}");
    }
}
