/*
 * Checks that a file or byte array carries a valid RSA signature over its SHA-256 hash, using a
 * public key embedded as base64-encoded XML. VerifyFile rejects empty paths, missing files, blank
 * signatures and files over the size cap, then reads the whole file and passes the bytes to
 * VerifyBytes. VerifyBytes decodes the signature and the key and checks PKCS#1 v1.5 padding.
 * Decoding and crypto errors inside VerifyBytes come back as false rather than as exceptions.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Game_Updater
{
    internal static class ManifestTrust
    {
        private const string PUBLIC_KEY_XML_B64 = "PFJTQUtleVZhbHVlPjxNb2R1bHVzPjBWdk5ZWDVqc2JXS3U5WXVxK3NkbmJBb2ZhazBXMlR0Qm1xYkhCTVR2anBYdEx2MjF2Y2pCZ2N6QWhXcm1laEdwdVZXVlZDZU5nTlNpYmhta2huWmFWSGFlQWZmdzl6U05ibkV3SnY2QVllZFJIcGZxc3oxWVNjNTM0emQyMlhXZWNVUW1aS1I5UVJwS21JN0NnK3d6TDhIbldEdWRFZ1EzYWIwSjNORzEzZUVXeFBqRW5mY21kaUtWZTVQMVk3UXVlWGtFMjJtdWdKdm5STE0vazRibUU2bDhyamFZRFFDbytub2c5TmtWbW13VWwyTFVTVksvOE0rS0pmV0lHbHNIV0o0ejRyWmYxSVBsbEs5b0h6Y0s0VFNzS1RlL3l2UFQ3MW16NWt3Ty9iTDFKSVFHeGMvZG1OZSsyMncyVEdKK2ZqQjVreGlCdVdXWml6RGFJajh4dz09PC9Nb2R1bHVzPjxFeHBvbmVudD5BUUFCPC9FeHBvbmVudD48L1JTQUtleVZhbHVlPg==";
        /// <summary>
        /// Size cap of 16 × 1024 × 1024 = 16,777,216 bytes. VerifyFile rejects anything larger from
        /// the FileInfo length, before reading any bytes into memory.
        /// </summary>
        public const long MaxSignedFileBytes = 16L * 1024L * 1024L;

        public static bool VerifyFile(string filePath, string signatureBase64)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) { return false; }
            if (string.IsNullOrWhiteSpace(signatureBase64)) { return false; }
            FileInfo info = new FileInfo(filePath);
            if (info.Length > MaxSignedFileBytes) { return false; }
            byte[] data = File.ReadAllBytes(filePath);
            return VerifyBytes(data, signatureBase64);
        }

        public static bool VerifyBytes(byte[] data, string signatureBase64)
        {
            if (data == null || data.Length == 0) { return false; }
            byte[] signature;
            // Trim lets a signature read from a text file keep a trailing newline. A null
            // signature throws inside this try and also yields false.
            try { signature = Convert.FromBase64String(signatureBase64.Trim()); }
            catch { return false; }
            string xml;
            try { xml = Encoding.UTF8.GetString(Convert.FromBase64String(PUBLIC_KEY_XML_B64)); }
            catch { return false; }
            try
            {
                using (SHA256 sha = SHA256.Create())
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    // Keeps the imported public key from being saved to a persistent key container
                    // when the provider is disposed.
                    rsa.PersistKeyInCsp = false;
                    rsa.FromXmlString(xml);
                    byte[] hash = sha.ComputeHash(data);
                    // VerifyHash takes the precomputed digest, so the signer must have signed the
                    // SHA-256 of exactly these bytes with PKCS#1 v1.5 padding.
                    return rsa.VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch { return false; }
        }
    }
}
