/*
 * Signs text with HMAC-SHA256 under a key read once from SecretKey in the constructor. The 32-byte
 * hash is returned as 64 upper-case hex characters, two per byte, so byte 10 becomes "0A". The
 * same text and key always give the same signature.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IxdaLia.Pure.Contracts;

namespace IxdaLia.Pure.Utils.Encrypts
{
    /// <summary>
    /// 采用HMAC-SHA256加密签名
    /// </summary>
    public class HmacSha256MD5Sign : SignatureBase
    {
        private readonly byte[] _key;

        /// <summary>
        /// 密钥
        /// </summary>
        protected virtual string SecretKey => "REPLACE_WITH_32_CHAR_SECRET_KEY!";

        #region Constructors

        /// <summary>
        /// SecretKey is virtual and read here, so an override cannot depend on state set in a
        /// derived constructor body.
        /// </summary>
        public HmacSha256MD5Sign()
        {
            _key = GetBytes(SecretKey);
        }

        #endregion
        /// <summary>
        /// 采用HMAC-SHA256加密签名
        /// </summary>
        /// <param name="plainText">原文</param>
        /// <returns>签名结果</returns>
        protected override string SignDataCore(string plainText)
        {
            using HMACSHA256 hmacSHA256 = new HMACSHA256(_key);
            byte[] data = hmacSHA256.ComputeHash(GetBytes(plainText));
            StringBuilder sb = new StringBuilder();
            foreach (string byteStr in data.Select(t => t.ToString("X2")))
            {
                sb.Append(byteStr);
            }
            return sb.ToString();
        }
    }
}
