/*
 * Decrypts a Base64 AES ciphertext into a UTF-8 string using the constant key with ECB mode and
 * PKCS7 padding; it keeps no state between calls.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DataFace.Bean
{
    /// <summary>
    /// 小区密码的AES解密(平台下发的密码为 AES-128/ECB/PKCS7 加密后的Base64字符串)
    /// </summary>
    public static class AESCrypt
    {
        /// <summary>
        /// 与平台约定的密钥(16字节)
        /// </summary>
        private const string Key = "YOUR_AES_KEY_16B";

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="str">Base64密文</param>
        /// <returns>明文</returns>
        public static string Decrypt(string str)
        {
            byte[] cipher = Convert.FromBase64String(str);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(Key);
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                // ECB needs no IV; a wrong key or damaged ciphertext usually fails the PKCS7 check
                // and throws CryptographicException.
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
