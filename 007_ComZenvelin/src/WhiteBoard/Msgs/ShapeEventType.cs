namespace Com.Zenvelin.WhiteBoard.Msgs
{
    /// <summary>
    /// 图元事件类型 (总线 Id): 粘贴的一批图元与其它批量图元同走 115, 改色为图元更改 113
    /// </summary>
    public enum ShapeEventType : long
    {
        ChangeColor = EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED,

        Copy = 115L,
    }
}
