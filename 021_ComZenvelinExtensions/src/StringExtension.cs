/*
 * Returns how many bytes a string takes in a given encoding, as a long.
 */
using System.Text;

namespace Com.Zenvelin.Extensions
{
    public static class StringExtension
    {
        public static void WriteToConsole(this object msg)
        {
        }

        public static void WriteToConsoleLine(this object msg)
        {
        }

        public static void WriteToConsoleLine(this object msg, string format, params object[] args)
        {
        }

        public static void WriteStackTrace(this object obj)
        {
        }

        public static long GetBytesLength(this string obj, Encoding encoding = null)
        {
            // With no encoding given, GB2312 is used, so ASCII characters count 1 byte each and
            // Chinese characters 2 (for example "ab中" counts 4).
            if (encoding == null) encoding = Encoding.GetEncoding("gb2312");
            return encoding.GetByteCount(obj);
        }
    }
}
