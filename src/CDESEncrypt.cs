/*
 * Turns text into Base64 of its DES encryption under a fixed 8-byte key and IV, and Decrypt turns
 * that back into the text. With DES's default PKCS7 padding, 5 UTF-8 bytes become one 8-byte
 * block, or 12 Base64 characters, and 8 bytes become two blocks, or 24 characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace JYMethord
{
    /// <summary>
    /// 参数文件的DES加解密，密文为Base64
    /// </summary>
    public static class CDESEncrypt
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("JYCommon");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("JYModel0");

        public static string Encrypt(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (DES des = DES.Create())
            {
                return Convert.ToBase64String(des.CreateEncryptor(Key, IV).TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// Throws when text is not Base64 of DES with this key.
        /// </summary>
        public static string Decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (DES des = DES.Create())
            {
                return Encoding.UTF8.GetString(des.CreateDecryptor(Key, IV).TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
