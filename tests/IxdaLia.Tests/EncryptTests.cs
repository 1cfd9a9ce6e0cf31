/*
 * Checks the encryptors and signers by round trips, fixed outputs and tamper cases. Each
 * EncryptBase must turn its own output back into a mixed Chinese, Latin and digit text and reject
 * null with ArgumentNullException. Each SignatureBase must verify its own signature and answer
 * false for changed data or a changed signature. The key tests bring in a second key or key pair
 * and expect decryption to fail or verification to answer false.
 */
using System;
using System.Security.Cryptography;
using IxdaLia.Pure.Contracts;
using IxdaLia.Pure.Utils.Encrypts;
using Xunit;

namespace IxdaLia.Tests
{
    public class EncryptTests
    {
        private const string Text = "明文 plain text 123";

        private class OtherKeyAes : AESEncrypt
        {
            protected override string SecretKey => "ANOTHER_32_CHAR_SECRET_KEY_0001!";
        }

        [Fact]
        public void EncryptorsRoundTrip()
        {
            using var keys = RSA.Create(2048);
            // The last RSAEncrypt takes a fresh 2048-bit pair as XML, public key first and private
            // key second, next to the parameterless one.
            foreach (EncryptBase e in new EncryptBase[] { new AESEncrypt(), new Base64Encrypt(), new RSAEncrypt(), new RSAEncrypt(keys.ToXmlString(false), keys.ToXmlString(true)) })
            {
                Assert.Equal(Text, e.Decrypt(e.Encrypt(Text)));
                Assert.Throws<ArgumentNullException>(() => e.Encrypt(null!));
                Assert.Throws<ArgumentNullException>(() => e.Decrypt(null!));
            }
            // A fresh IV per call, kept in front of the cipher bytes: 16 IV bytes + one block = 44 Base64 chars.
            var aes = new AESEncrypt();
            Assert.NotEqual(aes.Encrypt("hello"), aes.Encrypt("hello"));
            // "hello" is 5 UTF-8 bytes, padded to one 16-byte block; with the 16 IV bytes that
            // makes 32 bytes, which Base64 writes as 11 four-character groups.
            Assert.Equal(44, aes.Encrypt("hello").Length);
            Assert.Equal("5piO5paH", new Base64Encrypt().Encrypt("明文"));
        }

        [Fact]
        public void WrongKeyDoesNotDecrypt()
        {
            string cipher = new AESEncrypt().Encrypt(Text);
            string? result;
            // A wrong AES key may throw on padding or yield other text, so both outcomes count as
            // not decrypting.
            try { result = new OtherKeyAes().Decrypt(cipher); }
            catch (CryptographicException) { result = null; }
            Assert.NotEqual(Text, result);
            // Two parameterless RSAEncrypt instances are expected to hold different key pairs,
            // since one must fail to decrypt the other's output.
            Assert.ThrowsAny<CryptographicException>(() => new RSAEncrypt().Decrypt(new RSAEncrypt().Encrypt(Text)));
        }

        [Fact]
        public void SignaturesVerifyAndRejectTampering()
        {
            using var keys = RSA.Create(2048);
            var rsa = new RSASignature(keys.ToXmlString(false), keys.ToXmlString(true));
            foreach (SignatureBase s in new SignatureBase[] { new MD5Signature(), new HmacSha256MD5Sign(), rsa })
            {
                string sign = s.SignData(Text);
                Assert.True(s.VerifyData(sign, Text));
                Assert.False(s.VerifyData(sign, Text + "!"));
                // The first character is swapped for A, or for B when it already is A, so the
                // signature differs in exactly one character.
                Assert.False(s.VerifyData((sign[0] == 'A' ? "B" : "A") + sign.Substring(1), Text));
                Assert.Throws<ArgumentNullException>(() => s.SignData(null!));
                Assert.Throws<ArgumentNullException>(() => s.VerifyData(null!, Text));
            }
            // The fixed expected digests pin the output format as uppercase hex: 32 digits for
            // this signer and 64 for the next.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", new MD5Signature().SignData("abc"));
            Assert.Equal("B452D3136825E5FCC6C2306BD266B6B40BFC786FD2BD6315931365A698848ABD", new HmacSha256MD5Sign().SignData("abc"));
            // Verification needs the public key only; another key pair rejects the signature.
            string signed = rsa.SignData(Text);
            Assert.True(new RSASignature(keys.ToXmlString(false), "<unused/>").VerifyData(signed, Text));
            Assert.False(new RSASignature().VerifyData(signed, Text));
        }
    }
}
