namespace Com.Zenvelin.MsgCore
{
    /// <summary>
    /// 资源操作事件，值取自 ModuleMsgType
    /// </summary>
    public enum EventType
    {
        //保存成功，通知我的资源回到根目录
        SAVESUCCESS = (int)ModuleMsgType.CloudGoToMySource
    }
}
