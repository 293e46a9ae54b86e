using System.Text.RegularExpressions;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 正则校验
    /// </summary>
    public static class RegularUtil
    {
        /// <summary>
        /// 是否为手机号：1开头的11位数字
        /// </summary>
        public static bool GetPhoneRegular(string phone)
        {
            return Regex.IsMatch(phone ?? "", @"^1[3-9][0-9]{9}$");
        }

        /// <summary>
        /// 是否全为数字（输入框只许输入数字）
        /// </summary>
        public static bool IsNumber(string text)
        {
            return Regex.IsMatch(text ?? "", @"^[0-9]+$");
        }

        /// <summary>
        /// 文件名是否含有不能使用的字符 \ / : * ? " &lt; &gt; |
        /// </summary>
        public static bool IsFolderFileChar(string name)
        {
            return Regex.IsMatch(name ?? "", "[\\\\/:*?\"<>|]");
        }
    }
}
