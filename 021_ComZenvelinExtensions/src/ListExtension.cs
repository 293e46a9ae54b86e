/*
 * Extension methods for Collection<T>, ObservableCollection<T>, List<T>, IList<T> and
 * ListCollectionView. They cover predicate search, filtering, conversion, shallow copying,
 * de-duplication, slicing and in-place bubble sorts. The Sort overloads move elements only through
 * the matching Swap overload. Each SubList overload treats a count of -1 as "to the end" and
 * checks the range the same way before copying. No method holds state between calls; each either
 * returns a new container or changes the one it is given.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System;

namespace Com.Zenvelin.Extensions
{
    public static class ListExtension
    {
        /// <summary>
        /// 从指定的序列中搜索符合指定谓词所定义的条件的元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_obsCollection"></param>
        /// <param name="match"></param>
        /// <returns></returns>
        public static T Find<T>(this Collection<T> _obsCollection, Predicate<T> match)
        {
            // The predicate is checked before the loop, so a null predicate throws even on an
            // empty collection.
            if (match == null)
                throw new ArgumentNullException("match");

            for (int i = 0; i < _obsCollection.Count; i++)
            {
                if (match(_obsCollection[i]))
                    return _obsCollection[i];
            }
            // No match gives default(T), so a matched null element looks the same as no match.
            return default(T);
        }

        /// <summary>
        /// 检索与指定 目标谓词 所定义的条件相匹配的所有元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_list"></param>
        /// <param name="match"></param>
        /// <returns></returns>
        public static Collection<T> FindAll<T>(this Collection<T> _list, Predicate<T> match)
        {
            if (match == null)
                throw new ArgumentNullException("match");

            // The result holds the same element references as the source, in source order, so
            // later changes to the source do not affect it.
            Collection<T> kList = new Collection<T>();

            for (int i = 0; i < _list.Count; i++)
            {
                if (match(_list[i]))
                    kList.Add(_list[i]);
            }
            return kList;
        }

        /// <summary>
        /// 将当前集合中的每个元素转换为另一种类型，并使用该元素组成另一个类型的集合
        /// </summary>
        /// <typeparam name="T">源集合元素类型</typeparam>
        /// <typeparam name="TOutput">目标集合元素类型</typeparam>
        /// <param name="_list">源集合</param>
        /// <param name="converter">类型转换委托</param>
        /// <returns>返回适合目标类型的集合</returns>
        public static Collection<TOutput> ConvertAll<T, TOutput>(this Collection<T> _list, Converter<T, TOutput> converter)
        {
            // The converter is called once per element, in index order, so the output has the same
            // count and order as the input.
            if (converter == null)
                throw new ArgumentNullException("converter");

            Collection<TOutput> kOutList = new Collection<TOutput>();
            for (int i = 0; i < _list.Count; i++)
            {
                TOutput kOutput = converter(_list[i]);
                kOutList.Add(kOutput);
            }
            return kOutList;
        }

        #region 扩展原本的集合类型

        /// <summary>
        /// 克隆一个集合，支持List和ObservableCollection类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_list"></param>
        /// <returns></returns>
        public static IList<T> Clone<T>(this IList<T> _list)
        {
            if (_list == null)
                return null;
            // The copy is created from the runtime type (for example ObservableCollection<T> stays
            // ObservableCollection<T>), which requires that type to have a public parameterless
            // constructor; the elements themselves are shared, not cloned.
            IList<T> kRes = (IList<T>)Activator.CreateInstance(_list.GetType());

            for (int i = 0; i < _list.Count; i++)
            {
                kRes.Add(_list[i]);
            }
            return kRes;
        }

        /// <summary>
        /// 对<i>IList</i>去重
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_list"></param>
        /// <returns></returns>
        public static bool Deduplication<T>(this IList<T> _list)
        {
            // The HashSet adds items in order and keeps only the first of each equal group, so
            // [3,1,3,2] becomes three items. The list is then cleared and refilled in the
            // HashSet's enumeration order, which HashSet does not promise to match the original
            // order. The method always returns true.
            HashSet<T> hashSet = new HashSet<T>(_list);
            _list.Clear();
            foreach (T item in hashSet)
            {
                _list.Add(item);
            }
            return true;
        }

        /// <summary>
        /// 使用指定的相等比较器对<i>IList</i>去重
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_list"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public static bool Deduplication<T>(this IList<T> _list, IEqualityComparer<T> comparer)
        {
            // Same as the overload above, except the comparer decides which items count as equal
            // (for example a case-insensitive string comparer merges "a" and "A").
            HashSet<T> hashSet = new HashSet<T>(_list, comparer);
            _list.Clear();
            foreach (T item in hashSet)
            {
                _list.Add(item);
            }
            return true;
        }

        public static IList<T> SubList<T>(this IList<T> src, int index, int count = -1)
        {
            // A count of -1 means "everything from index on": with 5 items and index 2, count
            // becomes 3 and items 2, 3 and 4 are copied.
            if (count == -1)
                count = src.Count - index;
            // This rejects a slice that runs past the end; for example, index 2 with count 4 on 5
            // items gives 6 > 5 and throws ArgumentException.
            if (index > src.Count || (index + count) > src.Count)
                throw new ArgumentException("初始序号超出列表范围");

            // As in Clone, the result has the source's runtime type and needs a parameterless
            // constructor.
            IList<T> list = (IList<T>)Activator.CreateInstance(src.GetType());
            for (int i = 0; i < count; i++)
            {
                list.Add(src[i + index]);
            }
            return list;
        }

        #endregion 扩展原本的集合类型

        #region ObservableCollection扩展方法

        /// <summary>
        /// 检索与指定 Predicate 所定义的条件相匹配的所有元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_list"></param>
        /// <param name="match"></param>
        /// <returns></returns>
        public static ObservableCollection<T> FindAll<T>(this ObservableCollection<T> _list, Predicate<T> match)
        {
            if (match == null)
                throw new ArgumentNullException("match");

            ObservableCollection<T> kList = new ObservableCollection<T>();

            for (int i = 0; i < _list.Count; i++)
            {
                if (match(_list[i]))
                    kList.Add(_list[i]);
            }
            return kList;
        }

        /// <summary>
        /// 搜索与定义匹配的条件相匹配指定的第一个元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_obsCollection"></param>
        /// <param name="match"></param>
        /// <returns></returns>
        public static T Find<T>(this ObservableCollection<T> _obsCollection, Predicate<T> match)
        {
            if (match == null)
                throw new ArgumentNullException("match");
            for (int i = 0; i < _obsCollection.Count; i++)
            {
                if (match(_obsCollection[i]))
                    return _obsCollection[i];
            }
            return default(T);
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public static bool Sort<T>(this ObservableCollection<T> list, int flag = 1) where T : IComparable<T>
        {
            // Bubble sort in place: after pass i, the last i+1 positions hold their final values.
            // A flag of 1 sorts ascending, and any other value sorts descending. Example, flag 1
            // on [3,1,2]: the first pass swaps 3 with 1 and then 3 with 2, giving [1,2,3]. Only
            // strict comparisons swap, so equal items keep their relative order.
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = 0; j < list.Count - i - 1; j++)
                {
                    if (flag == 1)
                    {
                        // Each swap writes two indexer positions, so an ObservableCollection
                        // raises two Replace notifications per swap while sorting.
                        if (list[j].CompareTo(list[j + 1]) > 0)
                            list.Swap(j, j + 1);
                    }
                    else
                    {
                        if (list[j].CompareTo(list[j + 1]) < 0)
                            list.Swap(j, j + 1);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_obsCollection"></param>
        /// <param name="_func"></param>
        /// <returns></returns>
        public static bool Sort<T>(this ObservableCollection<T> _obsCollection, Func<T, T, bool> _func)
        {
            for (int i = 0; i < _obsCollection.Count; i++)
            {
                for (int j = 0; j < _obsCollection.Count - i - 1; j++)
                {
                    // The delegate must return true when its two arguments are out of order; for
                    // example (a, b) => a > b gives ascending order.
                    if (_func(_obsCollection[j], _obsCollection[j + 1]))
                        _obsCollection.Swap(j, j + 1);
                }
            }
            return true;
        }

        /// <summary>
        /// 交换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_obsCollection"></param>
        /// <param name="i"></param>
        /// <param name="j"></param>
        public static void Swap<T>(this ObservableCollection<T> _obsCollection, int i, int j)
        {
            // Out-of-range or equal indices make the call do nothing instead of throwing.
            if (i > _obsCollection.Count - 1 || i < 0 || j > _obsCollection.Count - 1 || j < 0 || i == j)
                return;
            T temp = _obsCollection[i];
            _obsCollection[i] = _obsCollection[j];
            _obsCollection[j] = temp;
            return;
        }

        /// <summary>
        /// 从指定的主集合中截取一部分，成为一个新的子集合
        /// </summary>
        /// <typeparam name="T"> 截取端点 </typeparam>
        /// <param name="src"> 数据源 </param>
        /// <param name="index"> 索引 </param>
        /// <param name="count"> 截取个数，默认值是索引后的全部 </param>
        /// <returns></returns>
        public static ObservableCollection<T> SubList<T>(this ObservableCollection<T> src, int index, int count = -1)
        {
            // Same count default and range check as the IList overload, but the result is always a
            // new ObservableCollection<T>.
            if (count == -1)
                count = src.Count - index;

            if (index > src.Count || (index + count) > src.Count)
                throw new ArgumentException("初始序号超出列表范围");

            ObservableCollection<T> list = new ObservableCollection<T>();
            for (int i = 0; i < count; i++)
            {
                list.Add(src[i + index]);
            }
            return list;
        }

        #endregion ObservableCollection扩展方法

        #region IList转换为ObservableCollection/List

        /// <summary>
        /// 克隆<see cref="IList{T}"> 列表</see>到<see cref="ObservableCollection{T}">  列表 </see>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static ObservableCollection<T> CloneToCollection<T>(this IList<T> list)
        {
            // A null input gives null; otherwise the items are copied by reference, in enumeration
            // order.
            if (list == null)
                return null;
            ObservableCollection<T> result = new ObservableCollection<T>();
            foreach (var item in list)
            {
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// 从指定的主列表中截取一部分，成为一个新的子列表
        /// </summary>
        /// <param name="view"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static ListCollectionView SubList(this ListCollectionView view, int index, int count = -1)
        {
            // view.Count and GetItemAt use positions in the view, so the slice follows the view's
            // current filter and sort, not the underlying source.
            if (count == -1)
                count = view.Count - index;

            if (index > view.Count || (index + count) > view.Count)
                throw new ArgumentException("初始序号超出列表范围");

            ObservableCollection<object> list = new ObservableCollection<object>();
            for (int i = 0; i < count; i++)
                list.Add(view.GetItemAt(i + index));
            // The new view wraps a fresh ObservableCollection<object>, so it carries none of the
            // source view's sorting, filtering or grouping.
            return new ListCollectionView(list);
        }

        /// <summary>
        /// 克隆<see cref="IList{T}"> 列表</see>到<see cref="List{T}">  列表 </see>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<T> CloneToList<T>(this IList<T> list)
        {
            // A null input gives null; otherwise the result is a plain List<T>, whatever the
            // source type is.
            if (list == null)
                return null;
            List<T> result = new List<T>();
            foreach (var item in list)
            {
                result.Add(item);
            }
            return result;
        }

        #endregion IList转换为ObservableCollection/List

        #region igsauth扩展，List转换

        /// <summary>
        /// 从指定的主集合中截取一部分，成为一个新的子集合
        /// </summary>
        /// <typeparam name="T"> 截取端点 </typeparam>
        /// <param name="src"> 数据源 </param>
        /// <param name="index"> 索引 </param>
        /// <param name="count"> 截取个数，默认值是索引后的全部 </param>
        /// <returns></returns>
        public static List<T> SubList<T>(this List<T> src, int index, int count = -1)
        {
            // Same count default and range check as the other SubList overloads; for example,
            // index 1 with count -1 on [a,b,c] gives [b,c].
            if (count == -1)
                count = src.Count - index;

            if (index > src.Count || (index + count) > src.Count)
                throw new ArgumentException("初始序号超出列表范围");

            List<T> list = new List<T>();
            for (int i = 0; i < count; i++)
            {
                list.Add(src[i + index]);
            }
            return list;
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public static bool Sort<T>(this List<T> list, int flag = 1) where T : IComparable<T>
        {
            // Same bubble sort as the ObservableCollection overload: flag 1 sorts ascending, and
            // any other value sorts descending.
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = 0; j < list.Count - i - 1; j++)
                {
                    if (flag == 1)
                    {
                        if (list[j].CompareTo(list[j + 1]) > 0)
                            list.Swap(j, j + 1);
                    }
                    else
                    {
                        if (list[j].CompareTo(list[j + 1]) < 0)
                            list.Swap(j, j + 1);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 交换互换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="i"></param>
        /// <param name="j"></param>
        public static void Swap<T>(this List<T> list, int i, int j)
        {
            // Unlike the ObservableCollection overload, there is no index check here, so a bad
            // index makes the List<T> indexer throw ArgumentOutOfRangeException.
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }

        /// <summary>
        /// 拓展Sort方法，支持自定义类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="_func"></param>
        /// <returns></returns>
        public static bool Sort<T>(this List<T> list, Func<T, T, bool> _func)
        {
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = 0; j < list.Count - i - 1; j++)
                {
                    // The swap happens when the delegate returns true for the adjacent pair (j,
                    // j+1).
                    if (_func(list[j], list[j + 1]))
                        list.Swap(j, j + 1);
                }
            }
            return true;
        }

        /// <summary>
        /// 克隆列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<T> Clone<T>(this List<T> list)
        {
            // When the static type is List<T>, this overload is picked over the IList<T> Clone,
            // and the result is always a new List<T> holding the same element references.
            if (list == null)
                return null;
            List<T> result = new List<T>();
            foreach (var item in list)
            {
                result.Add(item);
            }
            return result;
        }

        #endregion igsauth扩展，List转换
    }
}
