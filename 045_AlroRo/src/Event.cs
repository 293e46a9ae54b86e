namespace AlroRo
{
    using System;

    /// <summary>
    /// 游戏进程变化事件
    /// </summary>
    public class RunningProcessChangeEventArgs : System.EventArgs
    {

        /// <summary>
        /// 软件信息
        /// </summary>
        public SoftInfo SoftInfo { get; }
        /// <summary>
        /// 游戏进程变化事件构造器
        /// </summary>
        /// <param name="soft">软件信息</param>
        /// <param name="isRunning">是否运行</param>
        public RunningProcessChangeEventArgs(SoftInfo soft, bool isRunning)
        {
            // The soft argument is stored without a null check, so a null only fails later, in
            // ToString.
            this.SoftInfo = soft;
            IsRunning = isRunning;
        }
        /// <summary>
        /// 是否运行
        /// </summary>
        public bool IsRunning { get; }
        /// <summary>
        /// 转字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // No separator is placed between the two parts, so the bool text "True" or "False"
            // directly follows whatever SoftInfo.ToString() returns. A null SoftInfo throws
            // NullReferenceException here.
            return this.SoftInfo.ToString() + IsRunning.ToString();
        }
    }

    /// <summary>
    /// 控制台事件
    /// </summary>
    public class ConsoleEvent : System.EventArgs
    {
        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; }
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="message"></param>
        public ConsoleEvent(string message)
        {
            // A null or empty message is stored unchanged.
            Message = message;
        }
    }

    /// <summary>
    /// Windows锁屏事件
    /// </summary>
    public class WindowsLockEventArgs : EventArgs
    {
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="isLock"></param>
        public WindowsLockEventArgs(bool isLock)
        {
            IsLock = isLock;
        }
        /// <summary>
        /// 是否锁屏
        /// </summary>
        public bool IsLock { get; }

        /// <summary>
        /// Gives log output a fixed prefix followed by "True" or "False", with true meaning the
        /// session is locked.
        /// </summary>
        public override string ToString()
        {
            return "WindowsLockEventArgs : IsLock , " + IsLock.ToString();
        }
    }
}
