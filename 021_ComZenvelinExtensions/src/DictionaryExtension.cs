using System.Collections.Generic;

namespace Com.Zenvelin.Extensions
{
    public static class DictionaryExtension
    {
        /// <summary>
        /// 无论如何向该字典添加键值对，若不存在则新增，否则忽略
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Dictionary<TKey, TValue> TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            // Keeps the existing value when the key is present, unlike Add, which would throw on a
            // duplicate.
            if (!dict.ContainsKey(key))
                dict.Add(key, value);
            return dict;
        }

        /// <summary>
        /// 若指定键存在，则替换其值。不存在则添加
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dict"> 当前字典集 </param>
        /// <param name="key"> 指定的键 </param>
        /// <param name="value"> 要修改的值 </param>
        /// <returns></returns>
        public static Dictionary<TKey, TValue> AddOrReplace<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            // The indexer adds a missing key or overwrites an existing one, so this never throws
            // for a duplicate.
            dict[key] = value;
            return dict;
        }

        /// <summary>
        /// 返回指定的键，若不存在，则返回默认值
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default)
        {
            // Two lookups; the default is returned only for a missing key, not for a stored null.
            if (!dict.ContainsKey(key))
                return defaultValue;
            return dict[key];
        }

        /// <summary>
        /// 将指定的集合中的元素添加到字典中的末尾
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dict"></param>
        /// <param name="values"></param>
        /// <param name="replaceExisted">　是否取代现有的Key</param>
        /// <returns></returns>
        public static Dictionary<TKey, TValue> AddRange<TKey, TValue>(this Dictionary<TKey, TValue> dict, IEnumerable<KeyValuePair<TKey, TValue>> values, bool replaceExisted)
        {
            foreach (KeyValuePair<TKey, TValue> pair in values)
            {
                // With replaceExisted false the first value for a key wins; with true the last
                // pair in the input wins, including duplicates within values itself.
                if (!dict.ContainsKey(pair.Key) || replaceExisted)
                    dict[pair.Key] = pair.Value;
            }
            return dict;
        }
    }
}
