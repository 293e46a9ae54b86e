/*
 * A HostVisual that counts the StrokeInfo objects referencing it in a list. InUse,
 * HasSingleReference and Info all read that list: InUse means at least one entry,
 * HasSingleReference means exactly one, and Info gives the first entry. AddStrokeInfoRef and
 * RemoveStrokeInfoRef change the list one entry at a time, and CleanStrokeInfoRef empties it at
 * once. VisualTarget is built on first access with an empty ContainerVisual as its root, and the
 * same target is returned afterwards.
 */
using System.Windows.Media;
using System.Collections.Generic;

namespace Com.Zenvelin.Internal
{
    using Com.Zenvelin.Extensions;
    using System.Windows.Ink;

    /// <summary>
    /// 顾名思义，用于展示笔迹，包含对StrokeInfo的引用
    /// </summary>
    internal class DynamicRendererHostVisual : HostVisual
    {
        //包含引用数
        List<Ink.StrokeInfo> _strokeInfoList = new List<Ink.StrokeInfo>();

        //对可视化结果的引用
        private VisualTarget _visualTarget;

        internal bool InUse
        {
            get
            {
                return _strokeInfoList.Count > 0;
            }
        }

        internal bool HasSingleReference
        {
            get
            {
                return _strokeInfoList.Count == 1;
            }
        }

        internal VisualTarget VisualTarget
        {
            [System.Security.SecurityCritical]
            [System.Security.SecuritySafeCritical]
            get
            {
                if (_visualTarget == null)
                {
                    _visualTarget = new VisualTarget(this);
                    _visualTarget.RootVisual = new ContainerVisual();
                }
                return _visualTarget;
            }
        }

        /// <summary>
        /// Returns the earliest added reference still in the list, or null when the list is empty.
        /// </summary>
        internal Ink.StrokeInfo Info { get { if (InUse) return _strokeInfoList[0]; else return null; } }

        public DynamicRendererHostVisual()
            : base()
        {
        }

        /// <summary>
        /// StrokeInfoList里只有两种情况
        /// 1.preserveState=true,Ink=null
        /// 2.preserveState=false,Ink≠null
        /// </summary>
        internal void AddStrokeInfoRef(Ink.StrokeInfo si)
        {
            "AddStrokeInfoRef".WriteToConsoleLine();
            // Duplicates are kept, so adding the same StrokeInfo twice counts as two references.
            _strokeInfoList.Add(si);
        }

        internal void RemoveStrokeInfoRef(Ink.StrokeInfo si)
        {
            "RemoveStrokeInfoRef".WriteToConsoleLine();
            // List.Remove drops only the first matching entry and does nothing if none matches, so
            // each add needs its own remove before InUse becomes false.
            _strokeInfoList.Remove(si);
        }

        /// <summary>
        /// 清除引用
        /// 利用命令清屏后，首次调用RenderStroke会导致Info为空，系统尝试随机复用HostVisual，
        /// 会导致类似随机空Stroke的问题
        /// 清除引用会增加Dynamic Render Host Visual的使用数量
        /// 已知该办法虽然可以解决随机复用问题，但随着命令数量上升，屏幕无响应概率提高
        /// Stroke数量越多概率越高，也不符合设计初衷
        /// </summary>
        internal void CleanStrokeInfoRef()
        {
            "CleanStrokeInfoRef".WriteToConsoleLine();
            // Afterwards InUse is false and Info returns null, whatever references were still
            // held.
            _strokeInfoList.Clear();
        }
    }
}
