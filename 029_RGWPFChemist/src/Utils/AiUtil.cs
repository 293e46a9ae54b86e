/*
 * Declares two native entry points, one for recognition and one for setup, plus string helpers
 * used around them. The helpers join pieces with no separator, split text on spaces only, break
 * text into letter/digit runs and single symbols, and count characters. Calls into the native
 * library go straight through P/Invoke with stdcall, and this code does no checks on them.
 */
using RG.WPF.Chemist.Models;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace RG.WPF.Chemist.Utils
{
    public static class AiUtil
    {
        /// <summary>
        /// Passes the Point_In array and a separate length to the native recognize_and_match
        /// export; the meaning of the int result and what goes into results are decided on the
        /// native side.
        /// </summary>
        [DllImport(@"..\libs\zenvelin\Chemist\chemical_try.dll", EntryPoint = "recognize_and_match", CallingConvention = CallingConvention.StdCall)]
        public static extern int ChemicalRecognize(int[] results, Point_In[] array, int length);

        /// <summary>
        /// Sends the three strings to the native firststep_init_xml export with default string
        /// marshalling; nothing comes back.
        /// </summary>
        [DllImport(@"..\libs\zenvelin\Chemist\chemical_try.dll", EntryPoint = "firststep_init_xml", CallingConvention = CallingConvention.StdCall)]
        public static extern void InitFormulaXml(string xmlPath, string key, string modelPath);

        public static string ContactTexts(this IEnumerable<string> texts)
        {
            // Pieces are joined in order with no separator, so an empty sequence gives "". A null
            // sequence throws as soon as foreach starts.
            var result = "";
            foreach (var text in texts)
            {
                result += text;
            }
            return result;
        }

        public static IEnumerable<string> SplitEmpty(this string text)
        {
            // Null or empty input gives null, not an empty sequence, so callers must check before
            // enumerating.
            if (string.IsNullOrEmpty(text)) return null;
            // Only the space character separates, and tabs and newlines stay inside pieces; e.g.
            // "H2  + O2" gives "H2", "+", "O2".
            return text.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        public static IEnumerable<string> GetSingleElements(this string text)
        {
            if (string.IsNullOrEmpty(text)) return null;

            var result = new List<string>();
            var chars = text.ToCharArray();
            // Runs of letters or digits become one entry, and every other char becomes its own
            // entry, spaces included; '\n' only ends a run and is dropped. E.g. "H2O+Cl\n" gives
            // "H2O", "+", "Cl".
            var str = "";
            foreach (var c in chars)
            {
                if (char.IsLetterOrDigit(c))
                {
                    str += c.ToString();
                    continue;
                }

                if (str != "")
                    result.Add(str);
                if (c != '\n')
                    result.Add(c.ToString());
                str = "";
            }
            // Flushes the last run when the text ends on a letter or digit.
            if (str != "")
                result.Add(str);

            return result;
        }

        /// <summary>
        /// 整理某段文字, 去除 ' ' 存成一个字典
        /// Key = 字符
        /// Value = 个数
        /// </summary>
        public static Dictionary<char, int> ArrangeText(this string text)
        {
            // Null or empty text gives an empty dictionary, never null; counts are case-sensitive,
            // e.g. "Aa a" gives 'A' = 1 and 'a' = 2.
            var dict = new Dictionary<char, int>();
            if (!string.IsNullOrEmpty(text))
            {
                var chars = text.ToCharArray();
                foreach (var ch in chars)
                {
                    if (ch != ' ')
                    {
                        if (dict.TryGetValue(ch, out int num))
                        {
                            dict[ch] = num + 1;
                        }
                        else
                        {
                            dict.Add(ch, 1);
                        }
                    }
                }
            }
            return dict;
        }
    }
}
