/*
 * Shared helpers: a typed dictionary lookup, byte-to-hex formatting used for IDs and logs, and DES
 * encrypt and decrypt pairs that take the key either as raw bytes or as a UTF-8 string. The
 * constants are read by ElroTia's startup log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace QUARARIX.Communication
{
    public static class Common
    {
        /// <summary>
        /// Only a missing key yields defaultValue. A present value goes through Convert.ChangeType,
        /// so text that cannot convert to T throws instead; for example "12" read as int gives 12.
        /// </summary>
        public static T GetValue<T>(this Dictionary<string, string> @this, string key, T defaultValue = default)
        {
            if (@this.ContainsKey(key))
            {
                return (T)Convert.ChangeType(@this[key], typeof(T));
            }
            return defaultValue;
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, with the separator placed only between
        /// bytes: {0x0A, 0xFF} gives "0A,FF", and an empty collection gives "".
        /// </summary>
        public static string ToHexString(this ICollection<byte> @this, string split = ",")
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in @this)
            {
                if (sb.Length > 0)
                {
                    sb.Append(split);
                }
                sb.Append(item.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decrypts in ECB mode with the given bytes as the key. DES needs an 8-byte key, so other
        /// lengths throw when Key is set. FlushFinalBlock strips the padding and throws if the data
        /// is not correctly padded for this key.
        /// </summary>
        public static byte[] DesDecrypt(byte[] data, byte[] password)
        {
            using (DESCryptoServiceProvider _provider = new DESCryptoServiceProvider())
            {
                _provider.Key = password;
                _provider.IV = password;
                _provider.Mode = CipherMode.ECB;
                MemoryStream _mStream = new MemoryStream();
                using (CryptoStream _cStream = new CryptoStream(_mStream, _provider.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    _cStream.Write(data, 0, data.Length);
                    _cStream.FlushFinalBlock();
                    _cStream.Close();
                }
                byte[] _bytes = _mStream.ToArray();
                _mStream.Close();
                return _bytes;
            }
        }

        /// <summary>
        /// The string is UTF-8 encoded, so it must come to exactly 8 bytes, for example eight ASCII
        /// characters.
        /// </summary>
        public static byte[] DesDecrypt(byte[] data, string password)
        {
            byte[] _password = Encoding.UTF8.GetBytes(password);
            return DesDecrypt(data, _password);
        }

        /// <summary>
        /// Counterpart of DesDecrypt that uses the encryptor. With the provider's default padding,
        /// the output is the input rounded up to the next multiple of 8, plus a full block when
        /// already aligned (8 bytes in, 16 out).
        /// </summary>
        public static byte[] DesEncrypt(byte[] data, byte[] password)
        {
            using (DESCryptoServiceProvider _provider = new DESCryptoServiceProvider())
            {
                _provider.Key = password;
                _provider.IV = password;
                _provider.Mode = CipherMode.ECB;
                MemoryStream _mStream = new MemoryStream();
                using (CryptoStream _cStream = new CryptoStream(_mStream, _provider.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    _cStream.Write(data, 0, data.Length);
                    _cStream.FlushFinalBlock();
                    _cStream.Close();
                }
                byte[] _bytes = _mStream.ToArray();
                _mStream.Close();
                return _bytes;
            }
        }

        public static byte[] DesEncrypt(byte[] data, string password)
        {
            byte[] _password = Encoding.UTF8.GetBytes(password);
            return DesEncrypt(data, _password);
        }

        public const string Version = "1.0.0";

        public const string VersionTime = "2021-8-10";

        public const string FixedDesPwd = "CHANGEME";
    }
}
