/*
 * Encrypts and decrypts strings with DES in ECB mode and zero padding, keyed from the UTF-8 bytes
 * of Key, and exchanges ciphertext as Base64.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace BridaRel
{
    public class Crypto3DES
    {
        #region Private Fields
        private Encoding encoding;
        #endregion

        #region Public Fields
        public string Key
        {
            get
            {
                return "CHANGEME";
            }
        }
        public Encoding Encoding
        {
            get
            {
                // Falls back to UTF-8 when no encoding, or null, has been assigned.
                if (encoding == null)
                    encoding = Encoding.UTF8;
                return encoding;
            }
            set { encoding = value; }
        }
        #endregion

        #region Public Methods
        public string Encrypt3DES(string strString)
        {
            DESCryptoServiceProvider objDESCrypto = new DESCryptoServiceProvider();
            // The UTF-8 bytes of Key must match the 8-byte DES key size, or this assignment
            // throws.
            objDESCrypto.Key = System.Text.Encoding.UTF8.GetBytes(Key);
            objDESCrypto.Mode = CipherMode.ECB;
            objDESCrypto.Padding = PaddingMode.Zeros;

            // Plaintext bytes are zero-filled to a multiple of the 8-byte block: 10 bytes become
            // 16, which Base64 turns into 24 characters.
            return Convert.ToBase64String(objDESCrypto.CreateEncryptor().TransformFinalBlock(
                    System.Text.Encoding.UTF8.GetBytes(strString),
                    0, System.Text.Encoding.UTF8.GetBytes(strString).Length));
        }

        public string Decrypt3DES(string strString)
        {
            DESCryptoServiceProvider objDESCrypto = new DESCryptoServiceProvider();
            objDESCrypto.Key = System.Text.Encoding.UTF8.GetBytes(Key);
            objDESCrypto.Mode = CipherMode.ECB;
            objDESCrypto.Padding = PaddingMode.Zeros;

            // Invalid Base64 throws FormatException; TrimEnd strips the zero padding, and with it
            // any NUL characters that ended the original text.
            return System.Text.Encoding.UTF8.GetString(objDESCrypto.CreateDecryptor().
                    TransformFinalBlock(Convert.FromBase64String(strString), 0, Convert.FromBase64String(strString).Length)).TrimEnd('\0');
        }
        #endregion
    }
}
