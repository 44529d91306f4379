using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Game_Updater
{
    internal static class ManifestTrust
    {
        private const string PUBLIC_KEY_XML_B64 = "";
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
                    rsa.PersistKeyInCsp = false;
                    rsa.FromXmlString(xml);
                    byte[] hash = sha.ComputeHash(data);
                    return rsa.VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch { return false; }
        }
    }
}
