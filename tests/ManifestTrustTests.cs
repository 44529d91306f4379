/*
 * Checks ManifestTrust against a signed sample that sits in the test output folder, with its
 * base64 signature in a matching .sig file. The untouched sample must verify. Each of these must
 * return false instead of throwing: one flipped data bit, one flipped signature bit, an empty or
 * non-base64 signature, a missing file, and a file one byte over the size limit.
 */
using System;
using System.IO;
using Xunit;

namespace Game_Updater.Tests
{
    public class ManifestTrustTests
    {
        private static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "manifest.txt");
        private static readonly string Signature = File.ReadAllText(Sample + ".sig");

        [Fact]
        public void SignedSampleVerifies()
        {
            Assert.True(ManifestTrust.VerifyFile(Sample, Signature));
        }

        [Fact]
        public void ChangedDataOrBadSignatureOrFileIsRefused()
        {
            byte[] changed = File.ReadAllBytes(Sample);
            // Flipping the lowest bit of the first byte is the smallest change to the data.
            changed[0] ^= 1;
            Assert.False(ManifestTrust.VerifyBytes(changed, Signature));

            byte[] otherSig = Convert.FromBase64String(Signature);
            // Byte 10 is flipped inside the decoded signature, so the base64 text stays well
            // formed.
            otherSig[10] ^= 1;
            Assert.False(ManifestTrust.VerifyFile(Sample, Convert.ToBase64String(otherSig)));
            Assert.False(ManifestTrust.VerifyFile(Sample, ""));
            Assert.False(ManifestTrust.VerifyFile(Sample, "no es base64!"));
            Assert.False(ManifestTrust.VerifyFile(Sample + ".missing", Signature));

            string big = Path.GetTempFileName();
            try
            {
                using (var fs = new FileStream(big, FileMode.Create))
                    fs.SetLength(ManifestTrust.MaxSignedFileBytes + 1);
                Assert.False(ManifestTrust.VerifyFile(big, Signature));
            }
            finally
            {
                File.Delete(big);
            }
        }
    }
}
