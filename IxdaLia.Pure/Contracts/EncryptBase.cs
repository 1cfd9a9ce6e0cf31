using IxdaLia.Pure.Utils;
using System;
using System.Security.Cryptography;
using System.Text;

namespace IxdaLia.Pure.Contracts
{
    /// <summary>
    /// 加密解密基类
    /// </summary>
    /// <remarks>文本与字节之间按UTF-8转换</remarks>
    public abstract class EncryptBase
    {
        /// <summary>
        /// 加密模式
        /// </summary>
        public abstract CipherMode Mode { get; }

        /// <summary>
        /// 填充方式
        /// </summary>
        public abstract PaddingMode Padding { get; }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="plainText">明文</param>
        /// <returns>密文</returns>
        /// <exception cref="ArgumentNullException">明文为null</exception>
        public string Encrypt(string plainText) => EncryptCore(AppUtils.AssertNotNull(plainText, nameof(plainText)));

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="cipherText">密文</param>
        /// <returns>明文</returns>
        /// <exception cref="ArgumentNullException">密文为null</exception>
        public string Decrypt(string cipherText) => DecryptCore(AppUtils.AssertNotNull(cipherText, nameof(cipherText)));

        /// <summary>
        /// 加密的实现
        /// </summary>
        protected abstract string EncryptCore(string plainText);

        /// <summary>
        /// 解密的实现
        /// </summary>
        protected abstract string DecryptCore(string cipherText);

        /// <summary>
        /// 文本转字节(UTF-8)
        /// </summary>
        protected byte[] GetBytes(string text) => Encoding.UTF8.GetBytes(text);

        /// <summary>
        /// 字节转文本(UTF-8)
        /// </summary>
        protected string GetString(byte[] bytes) => Encoding.UTF8.GetString(bytes);
    }
}
