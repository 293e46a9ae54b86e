using EventCore;

namespace Com.Zenvelin.DataModel
{
    /// <summary>
    /// 状态事件
    /// </summary>
    public class UnturboWinChangeEventData : EventData
    {
        /// <summary>
        /// 状态类型
        /// </summary>
        public ChangeType WinChangeType { get; set; }
        /// <summary>
        /// 状态对应的值
        /// </summary>
        public object ChangeObj { get; set; }

        public UnturboWinChangeEventData()
        {
        }

        /// <summary>
        /// 状态来源同时作为事件源
        /// </summary>
        public UnturboWinChangeEventData(object changeObj, ChangeType type) : base(changeObj, null)
        {
            ChangeObj = changeObj;
            WinChangeType = type;
        }
    }

    /// <summary>
    /// 用户状态枚举
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// 激活
        /// </summary>
        Active,
        /// <summary>
        /// 上浮
        /// </summary>
        ClickUp,
        /// <summary>
        /// 下降
        /// </summary>
        DeActive,
        /// <summary>
        ///可见
        /// </summary>
        Visable,
        /// <summary>
        ///不可见
        /// </summary>
        Hidden,
        /// <summary>
        /// 轨迹变化
        /// </summary>
        TraceChange,
        /// <summary>
        /// 尺寸变化
        /// </summary>
        SizeChange,
        /// <summary>
        /// 可视性变化
        /// </summary>
        VisibilityChange,
        /// <summary>
        /// 加载选中图片
        /// </summary>
        LoadSelectimg
    }
}
