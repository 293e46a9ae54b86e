namespace Com.Zenvelin.VelriVan.TaskCenter
{
    /// <summary>
    /// 任务基类：记录初始化状态，子类在Init/UnInit里注册、注销自己的处理器
    /// </summary>
    public abstract class MyTask : LogObject, ITask
    {
        private bool isInit;

        public bool IsInit => isInit;

        bool ITask.IsDispose => false;

        public virtual void Init()
        {
            isInit = true;
        }

        public virtual void UnInit()
        {
            isInit = false;
        }

        public abstract void Dispose();
    }
}
