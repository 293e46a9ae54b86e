using Com.Zenvelin.MsgCore;
using Com.Zenvelin.WhiteBoard.Msgs;

namespace Com.Zenvelin.Mate
{
    /// <summary>
    /// 白板事件总线 Id：页与图元的 Id 取白板(Com.Zenvelin.WhiteBoard)发出时所用的值，
    /// 由 MqttInterfaces 转为 Page/Shape/Batch 消息；用户信息取 ModuleMsgType
    /// </summary>
    public enum EventDefines : long
    {
        //用户信息(ModuleEventData，参数为 UserModel 的 Json)
        SetUserInfo = ModuleMsgType.SetUserInfo,

        //新增页 (PageEventMsg)
        AddPage = 101L,
        //删除页 (PagesEventMsg 中的 PageEventMsg)
        RemovePage = 102L,
        //切换页 (PageEventMsg，Content 为空，PageIndex 为当前页)
        SlideChanged = 103L,
        //移动页
        MoveSlidePage = 104L,
        //多页操作 (PagesEventMsg)
        SetThumPage = 105L,
        //更新页时间
        UpdatePageTime = 106L,
        //页缩略图 (UpFiles: 页Id -> 缩略图路径)
        UpdatePageThumPath = 107L,
        //页缩放漫游 (UpFiles: 页Id -> Matrix)
        UpdatePageMatrix = 119L,
        //页背景色 (UpFiles: 页Id -> 颜色)
        UpdateBgColor = 131L,

        //图元 (ShapeEventData)
        AddShape = EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED,
        RemoveShape = EventBusConst.EVENT_VALUE_ID_SHAPE_DELETED,
        UpdateShape = EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED,
        MoveShape = EventBusConst.EVENT_VALUE_ID_SHAPE_MOVED,
        //清除页上的笔迹 (ShapeEventData，图元为空，PageId 为该页)
        DeleteAllShapes = 114L,
        //一批图元 (ShapesEventData)
        UpdateShapes = 115L,
        OrderChanged = 117L,
        UpdateShapeAtribute = 118L,
    }
}
