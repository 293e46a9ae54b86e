using System;
using System.Security.Cryptography;
using System.Text;

namespace RG.WPF.Chinese.Controls
{
    /// <summary>
    /// 字符串加解密（AES，密钥取 key 的 MD5）；结果为十六进制，可直接作文件名
    /// </summary>
    public static class SecurityUtil
    {
        public static string Encrypt(string str, string key)
        {
            using (var aes = Create(key))
            using (var encryptor = aes.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(str);
                var result = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                return BitConverter.ToString(result).Replace("-", "");
            }
        }

        public static string Decrypt(string str, string key)
        {
            using (var aes = Create(key))
            using (var decryptor = aes.CreateDecryptor())
            {
                var bytes = new byte[str.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
                }
                var result = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                return Encoding.UTF8.GetString(result);
            }
        }

        /// <summary>
        /// 同一明文总得到同一密文（固定 IV），缓存文件名才能复用
        /// </summary>
        private static Aes Create(string key)
        {
            var aes = Aes.Create();
            using (var md5 = MD5.Create())
            {
                aes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            aes.IV = new byte[16];
            return aes;
        }
    }
}
