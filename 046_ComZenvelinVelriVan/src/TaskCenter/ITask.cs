namespace Com.Zenvelin.VelriVan.TaskCenter
{
    /// <summary>
    /// 由TaskManager管理的后台任务
    /// </summary>
    public interface ITask
    {
        bool IsInit { get; }

        bool IsDispose { get; }

        void Init();

        void UnInit();

        void Dispose();
    }
}
