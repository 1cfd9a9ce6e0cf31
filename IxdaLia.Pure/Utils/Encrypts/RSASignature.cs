/*
 * Signs text with an RSA private key using SHA-256 and PKCS#1 v1.5 padding, and verifies with the
 * matching public key. Keys are held as XML strings, either generated as a fresh 2048-bit pair or
 * passed in. The signature is exchanged as Base64: a 2048-bit key gives 256 bytes, or 344 Base64
 * characters.
 */
using System;
using System.Security.Cryptography;

namespace IxdaLia.Pure.Utils.Encrypts
{
    /// <summary>
    /// RSA2签名
    /// </summary>
    public class RSASignature : IxdaLia.Pure.Contracts.SignatureBase
    {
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
        public RSASignature()
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                _pubKey = rsa.ToXmlString(false);
                _priKey = rsa.ToXmlString(true);
            }
        }

        public RSASignature(string pubKey, string priKey)
        {
            _pubKey = IxdaLia.Pure.Utils.AppUtils.AssertNotNull(pubKey, nameof(pubKey));
            _priKey = IxdaLia.Pure.Utils.AppUtils.AssertNotNull(priKey, nameof(priKey));
        }

        #endregion

        protected override string SignDataCore(string plainText)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PriKey);

                // SignData hashes the bytes with SHA-256 itself, so the raw text bytes are passed
                // rather than a precomputed hash.
                byte[] signature = rsa.SignData(GetBytes(plainText), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                return Convert.ToBase64String(signature);
            }
        }

        protected override bool VerifyDataCore(string cipherText, string plainText)
        {
            // The cipherText parameter holds the Base64 signature from SignDataCore. VerifyData
            // returns false when it does not match the text under the public key.
            byte[] signature = Convert.FromBase64String(cipherText);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PubKey);

                return rsa.VerifyData(GetBytes(plainText), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }
    }
}
