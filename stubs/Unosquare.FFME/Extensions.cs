// Small working replacement for the string helper that comes with Unosquare FFME (the library is not served).
using System;

namespace Unosquare.FFME
{
    public static class Extensions
    {
        /// <summary>
        /// 按序号比较(区分大小写)判断是否包含
        /// </summary>
        public static bool ContainsOrdinal(this string text, string value)
        {
            return text != null && value != null && text.IndexOf(value, StringComparison.Ordinal) >= 0;
        }
    }
}
