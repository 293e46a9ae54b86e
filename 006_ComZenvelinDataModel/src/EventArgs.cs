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
        Hidden
    }
}
