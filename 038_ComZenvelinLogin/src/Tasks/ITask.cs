using System;

namespace Com.Zenvelin.Login.Tasks
{
    /// <summary>
    /// Init and UnInit are separate from Dispose; IsInit reports which of them ran last.
    /// </summary>
    public interface ITask : IDisposable
    {
        /// <summary>
        /// 判断是否已初始化
        /// </summary>
        bool IsInit { get; }

        /// <summary>
        /// 任务初始化
        /// </summary>
        void Init();

        /// <summary>
        /// 任务销毁
        /// </summary>
        void UnInit();
    }
}
