namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    /// <summary>
    /// 执行器：带[Class(消息号)]的实现由ExecuterManager按消息号创建，再按IExecuteTcp或IExecuteMq调用
    /// </summary>
    internal interface IExecute
    {
    }
}
