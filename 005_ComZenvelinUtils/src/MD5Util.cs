/*
 * Computes MD5 digests of strings, files, streams and byte arrays, returning either the raw 16
 * bytes or a 32-character lowercase hex string. The file and stream variants all go through
 * GetMD5HashFromStream. Errors are rethrown as a plain Exception that carries the original message
 * behind the same "GetMD5HashFromFile() fail" prefix, whichever method raised it.
 */
using System.IO;
using System.Security.Cryptography;

namespace Com.Zenvelin.Utils
{
    public static class MD5Util
    {
        /// <summary>  
        /// 将字符串进行md5加密  
        /// </summary>  
        /// <param name="argString"></param>  
        /// <returns></returns>  
        public static string Str2MD5(string argString)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            // The bytes come from Encoding.Default, so the hash of non-ASCII text depends on that
            // encoding.
            byte[] argBytes = System.Text.Encoding.Default.GetBytes(argString);
            byte[] hashBytes = md5.ComputeHash(argBytes);
            string resultString = string.Empty;
            // Each byte becomes two lowercase hex digits. PadLeft restores the leading zero that
            // "x" drops, so 0x0A is written as "0a" rather than "a".
            for (int i = 0; i < hashBytes.Length; i++) 
                resultString += hashBytes[i].ToString("x").PadLeft(2, '0');
            return resultString;
        }

        /// <summary>
        /// 文件名GetMD5（byte[]）
        /// </summary>
        /// <param name="fileFullName"></param>
        /// <returns></returns>
        public static byte[] GetMD5HashFromFile(string fileFullName)
        {
            try
            {
                // The file is opened read-only with FileMode.Open, so a missing file throws and is
                // rewrapped by the catch below.
                FileStream file = new FileStream(fileFullName, FileMode.Open, FileAccess.Read);
                byte[] retVal = GetMD5HashFromStream(file);
                file.Close();

                return retVal;
            }
            catch (System.Exception ex)
            {
                // Only ex.Message is kept, so the type and stack trace of the original exception
                // are not carried into the new one.
                throw new System.Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        }

        /// <summary>
        /// 文件名GetMD5（string）
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetMD5StringFromFile(string fileName)
        {
            try
            {
                // The using block closes the file even when hashing or formatting throws.
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    byte[] retVal = GetMD5HashFromStream(file);
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    for (int i = 0; i < retVal.Length; i++)
                    {
                        sb.Append(retVal[i].ToString("x").PadLeft(2, '0'));
                    }
                    return sb.ToString();
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        }


        /// <summary>
        /// 文件流GetMD5（string）
        /// </summary>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        public static string GetMD5StringFromStream(Stream inputStream)
        {
            // Uses the same hex formatting as GetMD5StringFromFile. The stream is read from its
            // current position to the end and is left open for the caller.
            byte[] retVal = GetMD5HashFromStream(inputStream);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x").PadLeft(2, '0'));
            }
            return sb.ToString();
        }


        public static byte[] GetMD5HashFromStream(Stream inputStream)
        {
            try
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                // ComputeHash consumes the stream to its end, so a second call on the same stream
                // without rewinding hashes only what remains.
                byte[] retVal = md5.ComputeHash(inputStream);

                return retVal;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        }

        
        public static byte[] GetMD5HashFromByte(byte[] inputByte)
        {
            try
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                // A null array makes ComputeHash throw, and the caller sees that as the wrapped
                // Exception.
                byte[] retVal = md5.ComputeHash(inputByte);

                return retVal;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        }
    }
}
