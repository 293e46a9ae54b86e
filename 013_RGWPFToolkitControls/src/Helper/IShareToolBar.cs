using System;
using System.Collections.Generic;
using System.Windows;

namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// 分享工具栏：可借用白板工具栏(笔、颜色)的窗口。激活时白板的工具操作转给它
    /// </summary>
    public interface IShareToolBar
    {
        /// <summary>
        /// 父窗体
        /// </summary>
        Window Owner { get; }

        /// <summary>
        /// 是否是白板当前的工具焦点
        /// </summary>
        bool IsActived { get; set; }

        /// <summary>
        /// 当前笔的状态，null 时白板按自己的笔显示
        /// </summary>
        InkPenStatus PenStatus { get; }

        /// <summary>
        /// 转给本工具栏处理的工具
        /// </summary>
        List<ShareToolName> ShareToolNames { get; }

        /// <summary>
        /// 当前工具模式
        /// </summary>
        ShareToolMode ToolMode { get; }

        void Active();

        void Deactive();

        /// <summary>
        /// 执行白板工具栏上点击的工具
        /// </summary>
        void ShareToolInvoke(ShareToolName name);

        event EventHandler<ShareToolMode> ToolModeChanged;

        event EventHandler Activated;

        event EventHandler Deactivated;

        event DependencyPropertyChangedEventHandler IsVisibleChanged;
    }
}
