/*
 * Encrypts and decrypts strings with Rijndael in CBC mode and zero padding, using a fixed key and
 * IV taken from the UTF-8 bytes of two fields, with ciphertext exchanged as Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BridaRel{class CryptoAES
{
    /// <summary>
    /// Their UTF-8 bytes must fit Rijndael, 16, 24 or 32 bytes for the key and 16 for the IV at the
    /// default 128-bit block, or assigning them throws.
    /// </summary>
    private string clauPrivada = "CHANGE_ME_KEY_16";
    private string vector = "998B5B8897735126";
    // Encrypt the string.

    public string Encrypt(string toEncrypt) {       byte[] keyArray = UTF8Encoding.UTF8.GetBytes(clauPrivada);        byte[] vectorArray = UTF8Encoding.UTF8.GetBytes(vector);

        byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = keyArray;        rDel.IV = vectorArray;        rDel.Mode = CipherMode.CBC;        rDel.Padding = PaddingMode.Zeros;        ICryptoTransform cTransform = rDel.CreateEncryptor();
        // Zero padding fills to 16-byte blocks: a 20-byte input yields 32 bytes, which is 44
        // Base64 characters.
        byte[] resultArray = cTransform.TransformFinalBlock(
          toEncryptArray, 0, toEncryptArray.Length);        return System.Convert.ToBase64String(resultArray, 0, resultArray.Length);
    }    // Decrypt the string.
    public string Decrypt(string toDecrypt) {       byte[] keyArray = UTF8Encoding.UTF8.GetBytes(clauPrivada);        byte[] vectorArray = UTF8Encoding.UTF8.GetBytes(vector);
        byte[] toEncryptArray = System.Convert.FromBase64String(toDecrypt);        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = keyArray;        rDel.IV = vectorArray;        rDel.Mode = CipherMode.CBC;        rDel.Padding = PaddingMode.Zeros;
        // TrimEnd removes the zero padding along with any trailing NULs of the original text.
        ICryptoTransform cTransform = rDel.CreateDecryptor();        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);        return UTF8Encoding.UTF8.GetString(resultArray).TrimEnd('\0');    }}}
