namespace Com.Zenvelin.MateFiles.Pages.Events
{
    /// <summary>
    /// Pre and Next are page turns, reported through the same event as the drag phases Begin, Move
    /// and Finish.
    /// </summary>
    public enum MoveType
    {
        /// <summary>
        /// 开始
        /// </summary>
        Begin,

        /// <summary>
        /// 移动中
        /// </summary>
        Move,

        /// <summary>
        /// 完成
        /// </summary>
        Finish,

        /// <summary>
        /// 上一页
        /// </summary>
        Pre,

        /// <summary>
        /// 下一页
        /// </summary>
        Next,

    }
    public class MoveEventData : EventCore.EventData
    {
    
        public MoveType MoveType { get; private set; }
      
        public MoveEventData(MoveType moveType)
        {
            this.MoveType = moveType;
        }
    }
}
