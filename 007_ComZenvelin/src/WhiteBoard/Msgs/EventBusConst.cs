namespace Com.Zenvelin.WhiteBoard.Msgs
{
    /// <summary>
    /// 白板图元同步事件的总线 Id (101-119 段, 与 ShapeEventData 一起发出, Com.Zenvelin.Mate 的 MqttInterfaces 按 Id 接收):
    /// 110 新增, 112 删除, 113 更改, 116 层级移动; 插入与新增同为 110 (ShapeIndex 给出位置)。
    /// </summary>
    public static class EventBusConst
    {
        public const long EVENT_VALUE_ID_SHAPE_ADDED = 110L;

        public const long EVENT_VALUE_ID_SHAPE_INSERTED = EVENT_VALUE_ID_SHAPE_ADDED;

        public const long EVENT_VALUE_ID_SHAPE_DELETED = 112L;

        public const long EVENT_VALUE_ID_SHAPE_CHANGED = 113L;

        public const long EVENT_VALUE_ID_SHAPE_MOVED = 116L;
    }
}
