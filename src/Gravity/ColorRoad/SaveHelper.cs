/*
 * Stores objects as encrypted JSON files. Save serializes compact JSON, encrypts it through
 * EncryptionService, and writes the ciphertext followed by a 20-byte HMAC of it. Load splits off
 * the last 20 bytes, recomputes the HMAC over the rest, and decrypts and deserializes only when
 * the two match. LoadDataLegacy reads the same layout with a caller-supplied cipher and keyed
 * hash. Every load path returns default(T) instead of throwing, whether the file is missing, fails
 * verification or fails to decode.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using Newtonsoft.Json;

namespace Gravity.ColorRoad
{
    public static class SaveHelper
    {
        // HMAC is 20 bytes
        private const int HMAC_LENGTH = 20;

        /// <summary>
        /// Returns default(T), null for reference types, on any failure, so callers must check the
        /// result.
        /// </summary>
        public static T Load<T>(string path, EncryptionService encryptionService)
        {
            return LoadDataEx<T>(path, encryptionService);
        }

        /// <summary>
        /// Unlike loading, file errors here propagate to the caller; FileMode.Create overwrites an
        /// existing file.
        /// </summary>
        public static void Save(object obj, string path, EncryptionService encryptionService, JsonConverter enumConverter)
        {
            SaveDataEx(obj, path, encryptionService, enumConverter);
        }

        /// <summary>
        /// Failures are swallowed without a log, except a hash mismatch, which is logged.
        /// </summary>
        public static T LoadDataLegacy<T>(string path, SymmetricAlgorithm codec, KeyedHashAlgorithm hmac)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // A file shorter than 20 bytes gives a negative length, for example 10 bytes
                    // gives -10; the array allocation then throws and the catch returns
                    // default(T).
                    int dataLen = (int)(fs.Length - HMAC_LENGTH);

                    byte[] encodedBytes = new byte[dataLen];
                    fs.Read(encodedBytes, 0, encodedBytes.Length);

                    byte[] readingHMAC = new byte[HMAC_LENGTH];
                    fs.Read(readingHMAC, 0, HMAC_LENGTH);

                    // verify
                    byte[] computedHMAC = hmac.ComputeHash(encodedBytes);

                    // Equal base64 strings mean equal hash bytes.
                    string readingStr = Convert.ToBase64String(readingHMAC);
                    string computedStr = Convert.ToBase64String(computedHMAC);

                    if (readingStr != computedStr)
                    {
                        UnityEngine.Debug.LogErrorFormat("File {0} verification failed", path);
                        return default(T);
                    }

                    string json = EncryptionService.DecryptString(encodedBytes, codec);

                    return JsonExtension.FromJson<T>(json);
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        private static T LoadData<T>(string path, EncryptionService encryptionService)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    int dataLen = (int)fs.Length;

                    byte[] encodedBytes = new byte[dataLen];
                    fs.Read(encodedBytes, 0, encodedBytes.Length);

                    string json = encryptionService.DecodeString(encodedBytes);

                    return JsonExtension.FromJson<T>(json);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
                UnityEngine.Debug.LogErrorFormat("File {0} corrupted", path);

                return default(T);
            }
        }

        /// <summary>
        /// The hash is checked before decryption, so a file that fails verification never reaches
        /// DecodeString; exceptions are logged with the path.
        /// </summary>
        private static T LoadDataEx<T>(string path, EncryptionService encryptionService)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    int dataLen = (int)(fs.Length - HMAC_LENGTH);

                    byte[] encodedBytes = new byte[dataLen];
                    fs.Read(encodedBytes, 0, encodedBytes.Length);

                    byte[] readingHMAC = new byte[HMAC_LENGTH];
                    fs.Read(readingHMAC, 0, HMAC_LENGTH);

                    // verify
                    byte[] computedHMAC = encryptionService.GetHmac(encodedBytes);

                    string readingStr = Convert.ToBase64String(readingHMAC);
                    string computedStr = Convert.ToBase64String(computedHMAC);

                    if (readingStr != computedStr)
                    {
                        UnityEngine.Debug.LogErrorFormat("File {0} verification failed", path);
                        return default(T);
                    }

                    string json = encryptionService.DecodeString(encodedBytes);

                    return JsonExtension.FromJson<T>(json);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
                UnityEngine.Debug.LogErrorFormat("File {0} corrupted", path);

                return default(T);
            }
        }

        private static void SaveData(object obj, string path, EncryptionService encryptionService, JsonConverter enumConverter)
        {
            string json = obj.ToJson(Formatting.Indented, enumConverter);

            byte[] bytes = encryptionService.EncodeString(json);

            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                fs.Write(bytes, 0, bytes.Length);
            }
        }

        private static void SaveDataEx(object obj, string path, EncryptionService encryptionService, JsonConverter enumConverter)
        {
            // Formatting.None keeps the stored JSON compact; enumConverter decides how enum values
            // are written.
            string json = obj.ToJson(Formatting.None, enumConverter);

            byte[] encodedBytes = encryptionService.EncodeString(json);
            // The HMAC covers the ciphertext, not the JSON, which lets a load verify before
            // decrypting.
            byte[] hashBytes = encryptionService.GetHmac(encodedBytes);

            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                // Data first and hash last, matching the order the loaders read.
                fs.Write(encodedBytes, 0, encodedBytes.Length);
                fs.Write(hashBytes, 0, hashBytes.Length);
            }
        }
    }
}
