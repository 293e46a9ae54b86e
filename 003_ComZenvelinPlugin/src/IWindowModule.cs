using System;
using System.Windows;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// 窗体接口
    /// </summary>
    public interface IWindowModule : IModule
    {
        /// <summary>
        /// 控制窗体显示状态的数值
        /// visible的状态（1 2 3）
        /// </summary>
        int Visibility { get;   }
        /// <summary>
        /// 是否可单击打开
        /// </summary>
        bool Enabled { get;   }

        /// <summary>
        /// Size is a short; its units are set by implementers.
        /// </summary>
        short Size { get; }

        IntPtr Window { get; }
        /// <summary>
        /// 打开窗体
        /// </summary>
        void ShowWindow();

        /// <summary>
        /// 模块关闭事件
        /// </summary>
        event EventHandler Closed;
    }
}
