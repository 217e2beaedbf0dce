/*
 * xUnit tests of CrUtils and HdwIDUtils. They round-trip Rijndael under both hash algorithms, 3DES
 * with two key lengths through the string and byte overloads, and RSA through the hex/XML and
 * byte/parameter overloads. They require a wrong pass phrase to throw and DSA signatures to verify
 * only the unchanged text or hash. They also check hex conversion with its null cases and the form
 * of the hardware ids.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Com.Rise.Cryptography;
using Xunit;

namespace Tests
{
    public class CryptographyTests
    {
        /// <summary>
        /// The umlauts and Chinese characters are multi-byte in UTF-8, so each round trip also
        /// checks the text encoding.
        /// </summary>
        private const string Text = "Grüße aus Zürich, 你好, a text that spans several cipher blocks.";

        [Theory]
        [InlineData(CrUtils.HASH_ALG_MD5)]
        [InlineData(CrUtils.HASH_ALG_SHA1)]
        public void RijndaelRoundTrip(string hashAlgorithm)
        {
            byte[] cipher = CrUtils.EncryptRijndael(Text, "secret", hashAlgorithm);

            Assert.Equal(Text, CrUtils.DecryptRijndael(cipher, "secret", hashAlgorithm));
        }

        [Fact]
        public void RijndaelWithWrongPassPhraseThrows()
        {
            byte[] cipher = CrUtils.EncryptRijndael(Text, "secret", CrUtils.HASH_ALG_MD5);

            // ThrowsAny passes for CryptographicException or any type derived from it.
            Assert.ThrowsAny<CryptographicException>(() => CrUtils.DecryptRijndael(cipher, "wrong", CrUtils.HASH_ALG_MD5));
        }

        [Theory]
        [InlineData("0123456789abcdef")]
        [InlineData("0123456789abcdefghijklmn")]
        public void TripleDesRoundTrip(string key)
        {
            string base64 = CrUtils.Encrypt3DESToBase64(Text, key, "12345678");
            Assert.Equal(Text, CrUtils.Decrypt3DESFromBase64(base64, key, "12345678"));

            // Bytes 250 to 252 are not valid UTF-8, so this path is checked apart from any text
            // conversion.
            byte[] bytes = { 0, 1, 2, 250, 251, 252 };
            Assert.Equal(bytes, CrUtils.Decrypt3DES(CrUtils.Encrypt3DES(bytes, key, "12345678"), key, "12345678"));
        }

        [Fact]
        public void RsaRoundTrip()
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

            string hex = CrUtils.EncryptRSAToHex(Text, rsa.ToXmlString(false));
            Assert.Equal(Text, CrUtils.DecryptRSAFromHex(hex, rsa.ToXmlString(true)));

            byte[] data = Encoding.UTF8.GetBytes(Text);
            // ExportParameters(false) holds only the public key, enough to encrypt; decrypting
            // needs the private parameters from ExportParameters(true).
            byte[] cipher = CrUtils.EncryptRSA(data, rsa.ExportParameters(false), true);
            Assert.Equal(data, CrUtils.DecryptRSA(cipher, rsa.ExportParameters(true), true));
        }

        [Fact]
        public void DsaSignatureVerifiesOnlyTheSignedText()
        {
            DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();

            string signature = CrUtils.SignHashDSAToHex(Text, dsa.ToXmlString(true));
            Assert.True(CrUtils.VerifyHashDSAFromHex(Text, signature, dsa.ToXmlString(false)));
            // The only capital G is the first letter, so a one-character change must fail
            // verification.
            Assert.False(CrUtils.VerifyHashDSAFromHex(Text.Replace('G', 'g'), signature, dsa.ToXmlString(false)));

            // A 20-byte SHA-1 digest of the UTF-8 text; flipping its lowest bit below must make
            // verification fail.
            byte[] hash = new SHA1CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(Text));
            byte[] hashSignature = CrUtils.SignHashDSA(hash, dsa.ExportParameters(true));
            Assert.True(CrUtils.VerifyHashDSA(hash, hashSignature, dsa.ExportParameters(false)));
            hash[0] ^= 1;
            Assert.False(CrUtils.VerifyHashDSA(hash, hashSignature, dsa.ExportParameters(false)));
        }

        [Fact]
        public void HexConversion()
        {
            Assert.Equal("0001AB", CrUtils.BytesToHexStr(new byte[] { 0x00, 0x01, 0xAB }));
            Assert.Equal(new byte[] { 0x00, 0x01, 0xAB }, CrUtils.HexStrToBytes("0001AB"));
            // Null input gives an empty string or an empty array instead of an exception.
            Assert.Equal("", CrUtils.BytesToHexStr(null));
            Assert.Empty(CrUtils.HexStrToBytes(null));
        }

        [Fact]
        public void HardwareIds()
        {
            // The volume id differs between machines, so only its form is checked: decimal digits
            // and not "0".
            string volumeId = HdwIDUtils.GetHDDVolID("C");
            Assert.Matches("^[0-9]+$", volumeId);
            Assert.NotEqual("0", volumeId);

            Assert.Equal("SDKJijl46D", HdwIDUtils.GetCompName());
        }
    }
}
