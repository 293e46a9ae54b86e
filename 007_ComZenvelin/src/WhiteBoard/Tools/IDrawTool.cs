using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.WhiteBoard.Features;

namespace Com.Zenvelin.WhiteBoard.Tools {
    /// <summary>
    /// 书写绘图类型
    /// </summary>
    public enum InkType {
        /// <summary>
        /// 指针
        /// </summary>
        pointer,

        /// <summary>
        /// 笔
        /// </summary>
        pen,

        /// <summary>
        /// 板擦
        /// </summary>
        eraser,

        /// <summary>
        /// 文本输入
        /// </summary>
        text,

        /// <summary>
        /// 套索
        /// </summary>
        lasso
    }

    /// <summary>
    /// 工具的接口
    /// </summary>
    public interface IDrawTool {
        #region 属性
        /// <summary>
        /// 获得当前书写工具类型
        /// </summary>
        InkType InkType { get; }

        /// <summary>
        /// 获得工具生成图形与页面适配的矩阵
        /// </summary>
        Matrix Matrix { get; }

        /// <summary>
        /// 获得或设置当前基元
        /// </summary>
        IAtom Data { set; get; }

        /// <summary>
        /// 透视窗口下，是否穿透，进制任何处理
        /// </summary>
        bool WindowMousePenetration { get; }

        /// <summary>
        /// 当前所使用的设置
        /// </summary>
        IAtomAttribute OptionSettings { get; set; }

        /// <summary>
        /// 操作画布
        /// </summary>
        WhiteBoardCanvas OwnerCanvas { get; }

        #endregion

        #region 方法

        /// <summary>
        /// 启用当前的工具
        /// </summary>
        /// <param name="c"></param>
        void Start(WhiteBoardCanvas c);

        /// <summary>
        /// 关闭当前的工具
        /// </summary>
        void Stop();

        /// <summary>
        /// 鼠标单击
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="isDouble"></param>
        /// <returns></returns>
        bool MouseDown(Point pt, bool isDouble = false);

        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="pt"></param>
        void MouseMove(Point pt);

        /// <summary>
        /// 鼠标放开
        /// </summary>
        /// <param name="pt"></param>
        void MouseUp(Point pt);


        /// <summary>
        /// 释放内存
        /// </summary>
        void Release();

        #endregion
    }
}
