using System;
using System.Collections.Generic;

namespace Com.Zenvelin.DocumentViewer.Helper
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// 从 start 开始取最多 count 个元素，超出数组末尾的部分不取
        /// </summary>
        public static IEnumerable<T> Take<T>(this T[] array, int start, int count)
        {
            for (int i = start; i < Math.Min(array.Length, start + count); i++)
            {
                yield return array[i];
            }
        }
    }
}
