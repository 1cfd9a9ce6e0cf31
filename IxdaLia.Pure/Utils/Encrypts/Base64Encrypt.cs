/*
 * Base64-encodes the bytes GetBytes produces for the text, and reverses that with GetString. There
 * is no key or cipher, so Mode and Padding throw NotSupportedException. Input that is not valid
 * Base64 makes FromBase64String throw FormatException.
 */
using System;
using System.Security.Cryptography;

namespace IxdaLia.Pure.Utils.Encrypts
{
    /// <summary>
    /// Base64编码解码
    /// </summary>
    public class Base64Encrypt : Contracts.EncryptBase
    {
        public override CipherMode Mode => throw new NotSupportedException();

        public override PaddingMode Padding => throw new NotSupportedException();

        protected override string EncryptCore(string plainText)
        {
            byte[] bytes = GetBytes(plainText);
            return Convert.ToBase64String(bytes);
        }

        protected override string DecryptCore(string cipherText)
        {
            byte[] bytes = Convert.FromBase64String(cipherText);
            return GetString(bytes);
        }
    }
}
