namespace Com.Zenvelin.MsgCore
{
    /// <summary>
    /// 模块事件，值取自 ModuleMsgType
    /// </summary>
    public enum ModuleMsgEvents : long
    {
        //开启背景层：参数为 ParentHandleModel 的 Json，由打开资源的处理器接收
        AddGlobalMaskLayerEvent = ModuleMsgType.OpenResource
    }
}
