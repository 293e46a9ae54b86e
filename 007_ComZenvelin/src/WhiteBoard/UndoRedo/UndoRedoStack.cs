using System.Collections.Generic;

namespace Com.Zenvelin.WhiteBoard.UndoRedo
{
    /// <summary>
    /// 撤销、恢复两个列表的规则 (画布的 undoList / redoList): 新操作进撤销列表并清空恢复列表,
    /// 撤销与恢复在两个列表间移动最后一条
    /// </summary>
    public static class UndoRedoStack
    {
        /// <summary>
        /// 记下一次新操作; 超过 maxCount 时丢弃最早的
        /// </summary>
        public static void Push(IList<UndoRedoObject> undoList, IList<UndoRedoObject> redoList, UndoRedoObject uro, int maxCount)
        {
            if (uro == null)
            {
                return;
            }
            undoList.Add(uro);
            while (undoList.Count > maxCount && undoList.Count > 0)
            {
                undoList.RemoveAt(0);
            }
            redoList.Clear();
        }

        /// <summary>
        /// 取出 from 的最后一条放进 to 并返回; from 为空时返回 null
        /// </summary>
        public static UndoRedoObject Move(IList<UndoRedoObject> from, IList<UndoRedoObject> to)
        {
            if (from.Count == 0)
            {
                return null;
            }
            var uro = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            to.Add(uro);
            return uro;
        }
    }
}
