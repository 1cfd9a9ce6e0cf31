/*
 * Encrypts with an RSA public key and decrypts with the private key, both held as XML key strings.
 * The parameterless constructor generates a fresh 2048-bit pair that exists only in this instance.
 * The other constructor takes a stored pair. Each call builds a new provider from the XML, and
 * ciphertext travels as Base64.
 */
using System;
using System.Security.Cryptography;

namespace IxdaLia.Pure.Utils.Encrypts
{
    /// <summary>
    /// RSA加密解密
    /// </summary>
    public class RSAEncrypt :IxdaLia.Pure.Contracts.EncryptBase
    {
        #region Property

        /// <summary>
        /// 加密模式（不支持）
        /// </summary>
        public override CipherMode Mode => throw new NotSupportedException();

        /// <summary>
        /// 填充方式（不支持）
        /// </summary>
        public override PaddingMode Padding => throw new NotSupportedException();

        #endregion
        #region Fields

        private readonly string _pubKey;
        private readonly string _priKey;

        /// <summary>
        /// 公钥
        /// </summary>
        protected virtual string PubKey => _pubKey;

        /// <summary>
        /// 私钥
        /// </summary>
        protected virtual string PriKey => _priKey;

        #endregion

        #region Constructors

        /// <summary>
        /// 公私钥在构造函数内随机生成
        /// </summary>
        public RSAEncrypt()
        {
            // Both XML strings are exported before the provider is disposed. The pair is not
            // persisted, so text encrypted by this instance can only be decrypted by it or by one
            // built from the same strings.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                _pubKey = rsa.ToXmlString(false);
                _priKey = rsa.ToXmlString(true);
            }
        }

        public RSAEncrypt(string pubKey, string priKey)
        {
            _pubKey = IxdaLia.Pure.Utils.AppUtils.AssertNotNull(pubKey, nameof(pubKey));
            _priKey = IxdaLia.Pure.Utils.AppUtils.AssertNotNull(priKey, nameof(priKey));
        }

        #endregion

        protected override string EncryptCore(string plainText)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PubKey);

                // true selects OAEP padding with SHA-1, which caps a 2048-bit key at 256 - 2*20 -
                // 2 = 214 plaintext bytes. Longer input throws CryptographicException.
                byte[] encrypted = rsa.Encrypt(GetBytes(plainText), true);

                return Convert.ToBase64String(encrypted);
            }
        }

        protected override string DecryptCore(string cipherText)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                byte[] encryptArray =
                     Convert.FromBase64String(cipherText);

                // Decryption needs the private-key XML. Loading only a public key here makes
                // Decrypt fail.
                rsa.FromXmlString(PriKey);
                byte[] decrypted = rsa.Decrypt(encryptArray, true);

                return GetString(decrypted);
            }
        }
    }
}
