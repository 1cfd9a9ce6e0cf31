/*
 * Hashes the bytes GetBytes gives for the text with MD5 and returns the 16-byte digest as 32
 * upper-case hex characters. There is no key, so equal text always gives equal output.
 */
using System.Security.Cryptography;
using System.Text;

namespace IxdaLia.Pure.Utils.Encrypts
{
    /// <summary>
    /// MD5签名
    /// </summary>
    public class MD5Signature : IxdaLia.Pure.Contracts.SignatureBase
    {
        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="plainText">原文</param>
        /// <returns>签名结果</returns>
        protected override string SignDataCore(string plainText)
        {
            byte[] originalBytes = GetBytes(plainText);

            var sb = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                byte[] bytes = md5.ComputeHash(originalBytes, 0, originalBytes.Length);
                // "X2" pads each byte to two digits, so byte 5 becomes "05" and the length stays
                // fixed at 32.
                for (var i = 0; i < bytes.Length; i++)
                    sb.Append(bytes[i].ToString("X2"));
            }

            return sb.ToString();
        }
    }
}
