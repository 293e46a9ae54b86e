/*
 * Plain data holders with no logic. ParentHandleModel carries a window handle, an action code, a
 * point and a handwriting flag. TurboWinInfo holds one window's current and last-sent turbo
 * rectangles.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Annotations.Storage;
using Zenvelin.Internal.Ink;

namespace Com.Zenvelin.WhiteBoard.MsgModel
{
    class ParentHandleModel
    {
        public IntPtr Handle
        {
            get;set;
        }
        // 0:打开手写笔 1：关闭手写笔 2：点击包含按钮
        public int Type
        {
            get;set;
        }
        public Point Point
        {
            get;set;
        }

        public bool HandWriteStatus
        {
            get; set;
        }
    }
    public class TurboWinInfo
    {
        public UIElement ChangeWin { get; set; }
        public bool IsWinActive { get; set; }
        public bool IsVisiable { get; set; }
        //在前台全屏情况下，加速区域位于整个窗体的位置，相对于屏幕原点
        public Rect TurboRegion { get; set; }

        //在前台全屏情况下，加速区域位于整个窗体的位置，上一次发送的时候，相对于屏幕原点
        public Rect LastTurboRegion { get; set; }

        //在前台非全屏情况下，加速区域上一次发送的时候，以加速区域左上角为坐标原点的未加速区域
        public List<Rect> LastUnTurboRect { get; set; }

        //在前台非全屏情况下，加速区域当前的时候，以加速区域左上角为坐标原点的未加速区域
        public List<Rect> UnTurboRect { get; set; }

        /// <summary>
        /// A stored value kept apart from GetHashCode, which this class does not override.
        /// </summary>
        public int HashCode { get; set; }
        /// <summary>
        /// Puts UnTurboRect and TurboRegion on two lines separated by CRLF.
        /// </summary>
        public override string ToString()
        {
            return string.Format("UnTurboRect:{0}\r\nTurboRegion:{1}", UnTurboRect, TurboRegion);
        }
    }
}
