/*
 * Holds process-wide settings in one string-keyed dictionary that is created on first use.
 * SetParams stores or removes values, and GetParams reads them back with a caller-supplied
 * default, so a value is only seen after a SetParams call with the same key. RCCType and StartType
 * are the key names defined here. No locking is done around the dictionary.
 */
using System;
using System.Collections.Generic;

namespace VireCopyTool
{
    /// <summary>
    /// 全局参数配置静态类
    /// </summary>
    public static class GlobalConfig
    {
        /// <summary>
        /// 用于读取云办公类型参数
        /// </summary>
        public const string RCCType = nameof(RCCType);
        /// <summary>
        /// 用于获取启动类型参数
        /// </summary>
        public const string StartType = nameof(StartType);

        /// <summary>
        /// 全局参数
        /// </summary>
        private static Dictionary<string, object> curParams;
        /// <summary>
        /// 全局参数
        /// </summary>
        internal static Dictionary<string, object> CurParams { get => curParams ?? (curParams = new Dictionary<string, object>()); set => curParams = value; }

        /// <summary>
        /// 设置全局参数
        /// </summary>
        public static void SetParams(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                // Empty and whitespace-only keys are rejected as well as null, so "" and "  "
                // throw here.
                throw new ArgumentNullException("Key is Null");
            }

            // Passing null removes the key, so a later GetParams returns its default instead of a
            // stored null.
            if (value == null)
            {
                CurParams.Remove(key);
            }
            else
            {
                // Assigning through the indexer replaces an existing value instead of throwing on
                // a duplicate key.
                CurParams[key] = value;
            }
        }
        /// <summary>
        /// 获取全局参数 需提前设置 SetParams
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static object GetParams(string key, object defaultValue = null)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("Key is Null");
            }
            // Keys are matched with the dictionary's default case-sensitive comparison. The stored
            // object is returned as is, so callers cast it; RCCType, for example, holds a string.
            return CurParams.TryGetValue(key, out var value) ? value : defaultValue;
        }


    }



}
