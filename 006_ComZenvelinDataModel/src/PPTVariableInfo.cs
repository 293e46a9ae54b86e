using System;

namespace Com.Zenvelin.DataModel
{
    /// <summary>
    /// 一个打开的演示文稿的信息，PPT插件与教学黑板(MateAddin)各按消息Key保存一份
    /// </summary>
    public class PPTVariableInfo
    {
        /// <summary>
        /// 消息Key(PPTToMateAddinMsgModel.Key)，回传PPT的消息原样带回
        /// </summary>
        public string PPTMateKey { get; set; }

        /// <summary>
        /// 当前PresentationFullName
        /// </summary>
        public string PPTFullName { get; set; }

        /// <summary>
        /// PowerPoint窗口句柄
        /// </summary>
        public IntPtr PresentationHandle { get; set; } = IntPtr.Zero;

        /// <summary>
        /// 是微软 PowerPoint (false 为WPS，null 为未知)
        /// </summary>
        public bool? IsMicrosoftOpenPPT { get; set; }

        /// <summary>
        /// 幻灯片放映窗口句柄
        /// </summary>
        public IntPtr SlideShowHandle { get; set; } = IntPtr.Zero;

        /// <summary>
        /// 是否正在放映
        /// </summary>
        public bool IsSlideShowed { get; set; }
    }
}
