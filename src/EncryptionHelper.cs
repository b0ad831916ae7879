/*
 * Encrypts and decrypts strings with two stacked AES passes, each with its own fixed key and IV,
 * and carries the text between passes as Base64. Encrypt applies the first key pair and then the
 * second, and Decrypt undoes them in reverse order. Verify re-encrypts plain text and compares the
 * result with a stored ciphertext.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public static class EncryptionHelper
{
    private static readonly byte[] Key = Encoding.UTF8.GetBytes("KEY1_PLACEHOLDER");
    private static readonly byte[] Iv = Encoding.UTF8.GetBytes("IV01_PLACEHOLDER");

    private static readonly byte[] Key2 = Encoding.UTF8.GetBytes("KEY2_PLACEHOLDER");
    private static readonly byte[] Iv2 = Encoding.UTF8.GetBytes("IV02_PLACEHOLDER");

    public static string Encrypt(string plainText)
    {
        // Encrypt with first layer of encryption
        string firstLayerEncrypted = EncryptInternal(plainText, Key, Iv);

        // Encrypt again with second layer of encryption
        string secondLayerEncrypted = EncryptInternal(firstLayerEncrypted, Key2, Iv2);

        // The second pass encrypts the Base64 string from the first, so the result is Base64 of a
        // ciphertext of Base64 text.
        return secondLayerEncrypted;
    }

    public static string Decrypt(string cipherText)
    {
        // Decrypt first with the second layer of encryption
        string secondLayerDecrypted = DecryptInternal(cipherText, Key2, Iv2);

        // Decrypt again with the first layer of encryption
        string firstLayerDecrypted = DecryptInternal(secondLayerDecrypted, Key, Iv);

        // Removing the second layer first yields the first layer's Base64 string, which the first
        // key pair then decrypts.
        return firstLayerDecrypted;
    }

    // Internal method to handle the actual encryption
    private static string EncryptInternal(string plainText, byte[] key, byte[] iv)
    {
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = key;
            aesAlg.IV = iv;

            var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            using (var msEncrypt = new MemoryStream())
            {
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                using (var swEncrypt = new StreamWriter(csEncrypt))
                {
                    swEncrypt.Write(plainText);
                }
                // ToArray runs after the writer and crypto stream are disposed, because disposing
                // them flushes the final padded block.
                return Convert.ToBase64String(msEncrypt.ToArray());
            }
        }
    }

    // Internal method to handle the actual decryption
    private static string DecryptInternal(string cipherText, byte[] key, byte[] iv)
    {
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = key;
            aesAlg.IV = iv;

            var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            // Input that is not valid Base64 throws FormatException here, before any decryption is
            // tried.
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (var msDecrypt = new MemoryStream(buffer))
            using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
            using (var srDecrypt = new StreamReader(csDecrypt))
            {
                return srDecrypt.ReadToEnd();
            }
        }
    }
    internal static bool Verify(string plainText, string encryptedText)
    {
        string newEncryptedText = EncryptionHelper.Encrypt(plainText);
        // Equality works because the fixed keys and IVs make Encrypt deterministic: the same plain
        // text always gives the same ciphertext string.
        return newEncryptedText == encryptedText;
    }
}
