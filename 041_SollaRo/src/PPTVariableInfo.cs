using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Office.Interop.PowerPoint;

namespace SollaRo
{
    /// <summary>
    /// 加载项里一个打开的文稿：除了与教学黑板共用的信息，还有文稿、放映窗口、正在编辑的课堂工具图片
    /// </summary>
    public class PPTVariableInfo : Com.Zenvelin.DataModel.PPTVariableInfo
    {
        public PPTVariableInfo(Presentation presentation)
        {
            PPTPresentation = presentation;
        }

        public Presentation PPTPresentation { get; }

        /// <summary>
        /// 与教学黑板通信的消息Key
        /// </summary>
        public string PresentationMD5 { get => PPTMateKey; set => PPTMateKey = value; }

        /// <summary>
        /// 文稿编辑窗口句柄
        /// </summary>
        public IntPtr PresentationWindowHandle { get => PresentationHandle; set => PresentationHandle = value; }

        /// <summary>
        /// 文稿所在的容器窗口，没有时为null(存为object：字段类型是WPF的类时，没有WPF的进程一用这个类就加载失败)
        /// </summary>
        public Window PPTContainerWindow { get => pptContainerWindow as Window; set => pptContainerWindow = value; }

        private object pptContainerWindow;

        public SlideShowWindow PPTSlideShowWindow { get; set; }

        public IntPtr PPTSlideShowWindowHwnd { get => SlideShowHandle; set => SlideShowHandle = value; }

        /// <summary>
        /// 放映窗口所在的顶层窗口句柄
        /// </summary>
        public IntPtr PPTSlideShowWindowFormHwnd { get; set; }

        /// <summary>
        /// 放映时教学黑板的白板窗口句柄
        /// </summary>
        public IntPtr CurrentWhiteboardHandle { get; set; }

        /// <summary>
        /// 放映是教学黑板结束的，结束时不再通知教学黑板
        /// </summary>
        public bool IsMateSlideShowEndPPT { get; set; }

        /// <summary>
        /// 教学黑板最后一次要求翻页的时间
        /// </summary>
        public DateTime NextDateTime { get; set; }

        /// <summary>
        /// 教学黑板已显示过工具栏隐藏的提示
        /// </summary>
        public bool IsShowToolBarHideTip { get; set; }

        /// <summary>
        /// 正在教学黑板里编辑的课堂工具图片(按课堂工具key)，插入新图后删除，取消时恢复显示
        /// </summary>
        public Dictionary<string, Shape> EditClassToolShapes { get; } = new Dictionary<string, Shape>();

        /// <summary>
        /// 放映结束：清掉放映状态
        /// </summary>
        public void SlideShowEndDispose()
        {
            IsSlideShowed = false;
            IsMateSlideShowEndPPT = false;
            PPTSlideShowWindow = null;
            PPTSlideShowWindowHwnd = IntPtr.Zero;
            PPTSlideShowWindowFormHwnd = IntPtr.Zero;
            CurrentWhiteboardHandle = IntPtr.Zero;
        }
    }
}
