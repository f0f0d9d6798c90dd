/*
 * Provides static helpers for running an external program and capturing its output, for AES
 * encryption and decryption of strings to and from Base64 with a key and IV built into each
 * method, and for gzip-compressing one file into another path. The helpers share no state, so they
 * can be called in any order. EncryptStringAes and DecryptStringAes are inverses only because both
 * build the same key and IV from identical literals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace InspectVelnoto
{
    public static class Utility
    {
        /// <summary>
        /// Returns the program's standard output only when it exits within the timeout, both output
        /// streams reach their end, and standard error holds nothing but whitespace; otherwise it
        /// returns an empty string.
        /// </summary>
        public static string RunCommand(string appPath, string arguments)
        {
            using (Process process = new Process())
            {
                process.StartInfo = new ProcessStartInfo(appPath, arguments);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                StringBuilder output = new StringBuilder();
                StringBuilder error = new StringBuilder();
                // The limit applies to each of the three sequential waits, so a run can take up to
                // 180 seconds before being treated as timed out.
                var timeout = 60000; // 60 seconds

                using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
                using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
                {
                    process.OutputDataReceived += (sender, e) =>
                    {
                        // A null Data value marks the end of the stream; the wait handle lets the
                        // caller know every line has been appended before it reads the builder.
                        if (e.Data == null)
                        {
                            outputWaitHandle.Set();
                        }
                        else
                        {
                            output.AppendLine(e.Data);
                        }
                    };
                    process.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data == null)
                        {
                            errorWaitHandle.Set();
                        }
                        else
                        {
                            error.AppendLine(e.Data);
                        }
                    };

                    process.Start();

                    // Asynchronous reading of both streams must start after Start, and it keeps a
                    // full stdout or stderr pipe from blocking the child while the caller waits
                    // for it to exit.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    if (process.WaitForExit(timeout) &&
                        outputWaitHandle.WaitOne(timeout) &&
                        errorWaitHandle.WaitOne(timeout))
                    {
                        // Any non-whitespace text on standard error discards the whole output,
                        // even when the program also printed normal results.
                        if(!string.IsNullOrEmpty(error.ToString().Trim()))
                        {
                            return string.Empty;
                        }
                        return output.ToString();
                    }
                    else
                    {
                        // Kill can throw if the process has already exited or cannot be
                        // terminated; both cases are ignored so that the untimed WaitForExit and
                        // the empty return still follow.
                        try
                        {
                            process.Kill();
                        }
                        catch (InvalidOperationException)
                        {
                        }
                        catch (System.ComponentModel.Win32Exception)
                        {
                        }
                        process.WaitForExit();
                    }
                }
            }
            return string.Empty;
        }

        public static string EncryptStringAes(string plainText)
        {
            string key = "YOUR-32-CHARACTER-AES-KEY-HERE!!";
            string iv = "YOUR-16-CHAR-IV!";
            // ASCII gives one byte per character, so the 32-character key yields a 32-byte key,
            // which selects AES-256, and the 16-character IV matches the 16-byte AES block size.
            byte[] Key = Encoding.ASCII.GetBytes(key);
            byte[] IV = Encoding.ASCII.GetBytes(iv);
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");
            byte[] encrypted;
            // Create an AesCryptoServiceProvider object
            // with the specified key and IV.
            using (var aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    // With the provider's default CBC mode and PKCS7 padding, 5 bytes of plaintext
                    // become one padded 16-byte block, which is 24 Base64 characters.
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        // The array is taken only after the writer is disposed, because disposing
                        // it flushes and closes the CryptoStream, which writes the final padded
                        // block; reading earlier would lose that block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            // Return the encrypted bytes from the memory stream.
            return Convert.ToBase64String(encrypted);
        }

        public static string DecryptStringAes(string cipherText)
        {
            string key = "YOUR-32-CHARACTER-AES-KEY-HERE!!";
            string iv = "YOUR-16-CHAR-IV!";
            byte[] Key = Encoding.ASCII.GetBytes(key);
            byte[] IV = Encoding.ASCII.GetBytes(iv);
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;
            // Input that is not valid Base64 throws FormatException here, before any decryption;
            // text encrypted with a different key or IV usually fails with a
            // CryptographicException while reading.
            var encryptedAsBytes = Convert.FromBase64String(cipherText);
            // Create an AesCryptoServiceProvider object
            // with the specified key and IV.
            using (var aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(encryptedAsBytes))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))

                        // Read the decrypted bytes from the decrypting stream
                        // and place them in a string.
                        {
                            // The reader decodes the decrypted bytes as UTF-8 by default, matching
                            // the StreamWriter's default encoding in EncryptStringAes.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }

        /// <summary>
        /// Writes a gzip copy of the source to backupPath, which is created or overwritten; hidden
        /// files and files already ending in .gz are skipped, and nothing is written for them.
        /// </summary>
        public static void Compress(string filePathToCompress, string backupPath)
        {
            FileInfo fileToCompress = new FileInfo(filePathToCompress);
            // The source is opened before the attribute check, so a missing or locked file throws
            // even when it would have been skipped.
            using (FileStream originalFileStream = fileToCompress.OpenRead())
            {
                // The single & evaluates both tests, and the result is true only when the Hidden
                // flag is clear and the extension is not exactly ".gz"; ".GZ" still gets
                // compressed.
                if ((File.GetAttributes(fileToCompress.FullName) &
                        FileAttributes.Hidden) != FileAttributes.Hidden & fileToCompress.Extension != ".gz")
                {
                    // Create the compressed file.
                    using (FileStream compressedFileStream = File.Create(backupPath))
                    {
                        // Disposing the GZipStream first writes the gzip footer into the file
                        // stream, and the file stream is closed after that.
                        using (GZipStream compressionStream = new GZipStream(compressedFileStream,
                           CompressionMode.Compress))
                        {
                            // Copy the source file into  
                            // the compression stream. 
                            originalFileStream.CopyTo(compressionStream);
                        }
                    }
                }
            }
        }
    }
}
