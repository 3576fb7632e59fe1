/*
 * Turns a passphrase into a fixed AES key and IV, and uses them to encrypt UTF-8 strings to Base64
 * text and to decrypt that text back. Setting Phrase, which the constructor also does, hashes the
 * phrase with SHA-384 and overwrites the key and IV that every later Encrypt and Decrypt call
 * shares, so both ends must use the same phrase. Each non-empty call builds its own
 * RijndaelManaged instance from those arrays and clears it in a finally block. Empty input gives
 * an empty string in either direction.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace DG.Common.Utils.Encryption
{
    public class RijndaelHelper
    {
        /// <summary>
        /// The IV has 16 bytes, matching the 128-bit block size, and the key has 24 bytes, which
        /// gives a 192-bit AES key; GenerateKey fills both.
        /// </summary>
        private byte[] _IV;
        private byte[] _Key;

        private string _Phrase = "";

        /// <summary>
        /// The property is write-only, and assigning it regenerates the key and IV, so text
        /// encrypted under an earlier phrase no longer decrypts.
        /// </summary>
        public string Phrase
        {
            set
            {
                _Phrase = value;
                GenerateKey(_Phrase);
            }
        }

        public RijndaelHelper(string SecretPhrase)
        {
            Phrase = SecretPhrase;       
        }

        public string Encrypt(string EncryptValue)
        {
            CryptoStream cs = null;
            RijndaelManaged rm = null;
            ICryptoTransform transform = null;
            MemoryStream memoryStream = new MemoryStream(); 

            try
            {
                // An empty string returns "" without creating any cipher objects.
                if (EncryptValue.Length > 0)
                {
                    rm = new RijndaelManaged();

			        rm.Key = _Key;
			        rm.IV = _IV;

			        transform = rm.CreateEncryptor();
			        cs = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);

			        byte[] encryptBytes = UTF8Encoding.UTF8.GetBytes(EncryptValue);

                    cs.Write(encryptBytes, 0, encryptBytes.Length);
			        // FlushFinalBlock pads and writes the last block; without it the trailing
			        // partial block would be missing from memoryStream, so the output would be
			        // incomplete. For example, 5 UTF-8 bytes become one 16-byte block under the
			        // default PKCS7 padding, which is 24 Base64 characters.
			        cs.FlushFinalBlock();

			        return Convert.ToBase64String(memoryStream.ToArray());
                }

                return "";
            }
            finally
            {
                if (rm != null)
                    rm.Clear();

                if (transform != null)
                    transform.Dispose();

                if (memoryStream != null)
                    memoryStream.Close();
            }
        }

        public string Decrypt(string EncryptedValue)
        {
            CryptoStream cs = null;
            RijndaelManaged rm = null;
            ICryptoTransform transform = null;

            try
            {
                if (EncryptedValue.Length > 0)
                {
                    rm = new RijndaelManaged();

                    rm.Key = _Key;
                    rm.IV = _IV;

                    transform = rm.CreateDecryptor();

                    byte[] encryptedBytes = Convert.FromBase64String(EncryptedValue);
                    MemoryStream ms = new MemoryStream(encryptedBytes);

                    cs = new CryptoStream(ms, transform, CryptoStreamMode.Read);

                    // The buffer is the length of the ciphertext, which is never shorter than the
                    // padded plaintext, so the bytes left unfilled stay zero.
                    byte[] decryptBytes = new byte[encryptedBytes.Length];

                    int iRead = 0, iCount;
                    // Read can return fewer bytes than were requested, so the loop keeps reading
                    // at the running offset until it returns 0.
                    while ((iCount = cs.Read(decryptBytes, iRead, decryptBytes.Length - iRead)) > 0)
                        iRead += iCount;

                    // TrimEnd removes the zero bytes left unfilled in the buffer; a plaintext that
                    // really ended in NUL characters loses them as well.
                    return UTF8Encoding.UTF8.GetString(decryptBytes).TrimEnd('\0');
                }

                return "";
            }
            finally
            {
                if (rm != null)
                    rm.Clear();

                if (transform != null)
                    transform.Dispose();

                if (cs != null)
                    cs.Close();
            }
        }

        private void GenerateKey(string SecretPhrase)
        {
            _Key = new byte[24];
            _IV = new byte[16];

            // Retrieving the ASCII byte array of the phrase
            byte[] aPhrase = System.Text.Encoding.ASCII.GetBytes(SecretPhrase);

            // SHA-384 gives 48 bytes. Bytes 0–23 become the key, bytes 24–39 become the IV, and
            // bytes 40–47 go unused. ASCII encoding turns each non-ASCII character into '?', so
            // phrases that differ only in such characters produce the same key.
            SHA384Managed sha = new SHA384Managed();
            sha.ComputeHash(aPhrase);

            byte[] hash = sha.Hash;

            // Splitting the hash to create the key
            for (int i = 0; i < 24; i++)
                _Key[i] = hash[i];

            for (int i = 24; i < 40; i++)
                _IV[i - 24] = hash[i];

        }
    }
}
