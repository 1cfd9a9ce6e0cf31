/*
 * Encrypts and decrypts strings with AES, using a key taken once from SecretKey in the
 * constructor. Each encryption makes a fresh random IV and prepends it to the ciphertext before
 * Base64-encoding the whole. Decryption splits the first 16 bytes back off as the IV. Mode and
 * Padding chosen at construction apply to both directions, so both sides must use the same
 * settings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IxdaLia.Pure.Utils.Encrypts
{
    /// <summary>
    /// AES加密解密
    /// </summary>
    public class AESEncrypt : Contracts.EncryptBase
    {
        #region Fields

        /// <summary>
        /// Filled from the virtual SecretKey during construction. An override of SecretKey
        /// therefore cannot use state set in a derived constructor body.
        /// </summary>
        private readonly byte[] _key;

        #endregion

        #region Properties

        /// <summary>
        /// 密钥
        /// </summary>
        protected virtual string SecretKey => "REPLACE_WITH_32_CHAR_SECRET_KEY!";

        /// <summary>
        /// 加密模式
        /// </summary>
        public override CipherMode Mode { get; }

        /// <summary>
        /// 填充值
        /// </summary>
        public override PaddingMode Padding { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// 加载AES加密
        /// </summary>
        /// <param name="mode">算法模式</param>
        /// <param name="padding">填充方式</param>
        public AESEncrypt(CipherMode mode = CipherMode.CBC, PaddingMode padding = PaddingMode.PKCS7)
        {
            Mode = mode;
            Padding = padding;
            _key = GetBytes(SecretKey);
        }

        #endregion

        #region Methods

        protected override string EncryptCore(string plainText)
        {
            using (var aesAlg = Aes.Create())
            {
                // Aes accepts only 16-, 24- or 32-byte keys, and assigning any other length
                // throws, so an overridden SecretKey must produce one of those lengths through
                // GetBytes.
                aesAlg.Key = _key;
                aesAlg.Mode = Mode;
                aesAlg.Padding = Padding;
                // A new IV on every call means the same plaintext encrypts to different output
                // each time. Decryption still works because the IV travels with the data.
                aesAlg.GenerateIV();
                byte[] iv = aesAlg.IV;

                // 创建加密器
                using (ICryptoTransform encryptor = aesAlg.CreateEncryptor())
                {
                    // The IV is written first, then the ciphertext. ToArray is called only after
                    // the CryptoStream is disposed, since disposal writes the final padded block,
                    // and MemoryStream.ToArray still works once the stream is closed. Example: 5
                    // UTF-8 bytes become one 16-byte block, plus the 16-byte IV, giving 32 bytes
                    // or 44 Base64 characters.
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        // 将 IV 写入加密后的数据流的开头
                        msEncrypt.Write(iv, 0, iv.Length);

                        // 创建加密流
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            // 将要加密的字符串转换为字节数组
                            byte[] toEncryptedArray = Encoding.UTF8.GetBytes(plainText);
                            // 进行加密
                            csEncrypt.Write(toEncryptedArray, 0, toEncryptedArray.Length);
                        }
                        // 将加密后的字节数组转换为字符串
                        string encryptedText = Convert.ToBase64String(msEncrypt.ToArray());
                        return encryptedText;
                    }
                }
            }
        }

        protected override string DecryptCore(string cipherText)
        {
            // The first 16 bytes are the IV, matching the AES block size written by EncryptCore,
            // and the rest is ciphertext. Fewer than 16 decoded bytes makes BlockCopy throw, while
            // exactly 16 leaves an empty ciphertext array.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            byte[] iv = new byte[16];
            Buffer.BlockCopy(cipherBytes, 0, iv, 0, iv.Length);
            byte[] encryptedData = new byte[cipherBytes.Length - iv.Length];
            Buffer.BlockCopy(cipherBytes, iv.Length, encryptedData, 0, encryptedData.Length);

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = _key;
                aesAlg.IV = iv;

                aesAlg.Mode = Mode;
                aesAlg.Padding = Padding;

                // 创建解密器
                using (ICryptoTransform decryptor = aesAlg.CreateDecryptor())
                {
                    using (MemoryStream msDecrypt = new MemoryStream(encryptedData))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            // StreamReader defaults to UTF-8, which matches the Encoding.UTF8 used
                            // when encrypting.
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                // 读取解密后的字符串
                                string decryptedText = srDecrypt.ReadToEnd();
                                return decryptedText;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
