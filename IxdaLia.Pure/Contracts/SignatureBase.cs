using IxdaLia.Pure.Utils;
using System;
using System.Text;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 签名基类
    /// </summary>
    /// <remarks>文本按UTF-8转为字节</remarks>
    public abstract class SignatureBase
    {
        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="plainText">原文</param>
        /// <returns>签名结果</returns>
        /// <exception cref="ArgumentNullException">原文为null</exception>
        public string SignData(string plainText) => SignDataCore(AppUtils.AssertNotNull(plainText, nameof(plainText)));

        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="cipherText">签名</param>
        /// <param name="plainText">原文</param>
        /// <returns>签名是否与原文相符</returns>
        /// <exception cref="ArgumentNullException">签名或原文为null</exception>
        public bool VerifyData(string cipherText, string plainText)
            => VerifyDataCore(AppUtils.AssertNotNull(cipherText, nameof(cipherText)), AppUtils.AssertNotNull(plainText, nameof(plainText)));

        /// <summary>
        /// 签名的实现
        /// </summary>
        protected abstract string SignDataCore(string plainText);

        /// <summary>
        /// 验证签名的实现：默认重新签名原文并与签名比较
        /// </summary>
        protected virtual bool VerifyDataCore(string cipherText, string plainText)
            => string.Equals(SignDataCore(plainText), cipherText, StringComparison.Ordinal);

        /// <summary>
        /// 文本转字节(UTF-8)
        /// </summary>
        protected byte[] GetBytes(string text) => Encoding.UTF8.GetBytes(text);
    }
}
