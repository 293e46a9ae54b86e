using System;

namespace Com.Zenvelin.SC.Network.RDEP.Handshake
{
    /// <summary>
    /// 指定握手的事件数据。
    /// </summary>
    public class HandshakeEventArgs : EventArgs
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public HandshakeEventArgs() { }
        /// <summary>
        /// 指定错误对象构造
        /// </summary>
        /// <param name="error">错误对象</param>
        public HandshakeEventArgs(Exception error) : this()
        {
            // Stays null when the parameterless constructor is used.
            this.error = error;
        }

        /// <summary>
        /// 表示默认的HandshakeEventArgs。
        /// </summary>        
        public static new HandshakeEventArgs Empty = new HandshakeEventArgs();

        /// <summary>
        /// There is no setter, so an instance's error is fixed at construction.
        /// </summary>
        private Exception error;
        /// <summary>
        /// 获取握手处理时发生的异常对象。
        /// </summary>
        public Exception Error
        {
            get { return error; }
        }
    }
}
