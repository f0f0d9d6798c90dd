using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace IxleVia
{
    /// <summary>
    /// AES string helpers with a fixed key and IV, plus gzip backup of files.
    /// </summary>
    class Utility
    {
        public static string EncryptStringAes(string plainText)
        {
            // Key and IV must match those in DecryptStringAes exactly, or decryption throws or
            // yields wrong text. AES accepts only 16, 24 or 32 key bytes and a 16-byte IV.
            var key = "KEY_PLACEHOLDER_0123456789ABCDEF";
            var iv = "IV_PLACEHOLDER00";
            // ASCII maps each character to one byte, so byte counts equal string lengths.
            byte[] encryptionKey = System.Text.Encoding.ASCII.GetBytes(key);
            byte[] initializationVectorBuffer = System.Text.Encoding.ASCII.GetBytes(iv);

            // An empty string is rejected with the same exception as null.
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (encryptionKey == null || encryptionKey.Length == 0)
                throw new ArgumentNullException("Key");
            if (initializationVectorBuffer == null || initializationVectorBuffer.Length == 0)
                throw new ArgumentNullException("IV");

            byte[] encrypted;

            // Create an AesCryptoServiceProvider object
            // with the specified key and IV.
            using (var aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = encryptionKey;
                aesAlg.IV = initializationVectorBuffer;

                // Create an encryptor to perform the stream transform.
                using (var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                {
                    // Create the streams used for encryption.
                    using (var msEncrypt = new MemoryStream())
                    {
                        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the writer closes the CryptoStream, which writes the final
                            // padded block. Reading the buffer before this would lose that block.
                            // The writer's default UTF-8 matches the reader in DecryptStringAes.
                            using (var swEncrypt = new StreamWriter(csEncrypt))
                            {
                                //Write all data to the stream.
                                swEncrypt.Write(plainText);
                            }

                            // MemoryStream.ToArray still works after the stream has been closed.
                            encrypted = msEncrypt.ToArray();
                        }
                    }
                }
            }

            // Return the encrypted bytes from the memory stream.
            return Convert.ToBase64String(encrypted); ;
        }

        public static string DecryptStringAes(string cipherText)
        {
            var key = "KEY_PLACEHOLDER_0123456789ABCDEF";
            var iv = "IV_PLACEHOLDER00";
            byte[] encryptionKey = System.Text.Encoding.ASCII.GetBytes(key);
            byte[] initializationVectorBuffer = System.Text.Encoding.ASCII.GetBytes(iv);

            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (encryptionKey == null || encryptionKey.Length == 0)
                throw new ArgumentNullException("Key");
            if (initializationVectorBuffer == null || initializationVectorBuffer.Length == 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Convert string back to byte array
            var newCipherText = Convert.FromBase64String(cipherText);

            // Create an AesCryptoServiceProvider object
            // with the specified key and IV.
            using (var aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = encryptionKey;
                aesAlg.IV = initializationVectorBuffer;

                // Create a decryptor to perform the stream transform.
                using (var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                {
                    // Create the streams used for decryption.
                    using (var msDecrypt = new MemoryStream(newCipherText))
                    {
                        // A wrong key or altered data usually throws CryptographicException on
                        // padding while reading. Malformed Base64 has already thrown
                        // FormatException.
                        using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (var srDecrypt = new StreamReader(csDecrypt))
                            {
                                // Read the decrypted bytes from the decrypting stream and place them in a string.
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
            }
            return plaintext;
        }

        /// <summary>
        /// Compress an existing file into a new file
        /// </summary>
        /// <param name="filePathToCompress">The logs path</param>
        /// <param name="backupPath">The backup path</param>
        public static void Compress(string filePathToCompress, string backupPath)
        {
            var fileToCompress = new FileInfo(filePathToCompress);

            // The source is opened before the checks, so a missing file throws even when it would
            // be skipped.
            using (FileStream originalFileStream = fileToCompress.OpenRead())
            {
                // Hidden files and files already ending in ".gz" are skipped, and no backup is
                // written. The extension test is case-sensitive.
                if ((File.GetAttributes(fileToCompress.FullName) &
                     FileAttributes.Hidden) != FileAttributes.Hidden & fileToCompress.Extension != ".gz")
                {
                    // Any existing file at backupPath is overwritten.
                    using (FileStream compressedFileStream = File.Create(backupPath))
                    {
                        using (GZipStream compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                        {
                            originalFileStream.CopyTo(compressionStream);
                        }
                    }
                }
            }
        }
        

    }
}
