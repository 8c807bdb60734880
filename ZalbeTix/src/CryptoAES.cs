/*
 * Encrypts and decrypts strings with AES (Rijndael) in CBC mode, using a key and an IV taken from
 * the UTF-8 bytes of two fixed fields, and carries the ciphertext as Base64 text. Encrypt and
 * Decrypt build identical cipher settings, so only strings made by Encrypt round-trip.
 */
using System;
using System.Security.Cryptography;

namespace ZalbeTix
{
    class CryptoAES
    {
        private string clauPrivada = "YOUR_AES_KEY_16B";
        private string vector = "YOUR_AES_IV_16B_";

        public string Encrypt(string toEncrypt)
        {
            byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(clauPrivada);
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);
            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.IV = System.Text.Encoding.UTF8.GetBytes(vector);
            rDel.Mode = CipherMode.CBC;
            rDel.Padding = PaddingMode.Zeros;
            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        public string Decrypt(string toDecrypt)
        {
            byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(clauPrivada);
            // Throws FormatException if the input is not valid Base64; unlike
            // Funcions.Base64Decode, nothing here catches it.
            byte[] toEncryptArray = Convert.FromBase64String(toDecrypt);
            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.IV = System.Text.Encoding.UTF8.GetBytes(vector);
            rDel.Mode = CipherMode.CBC;
            rDel.Padding = PaddingMode.Zeros;
            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            // The padding bytes are zeros, so trailing '\0' characters are trimmed here, and a
            // plaintext that itself ended in NULs comes back shorter.
            return System.Text.Encoding.UTF8.GetString(resultArray).TrimEnd('\0');
        }
    }
}
