using Com.Zenvelin.MateFiles.Attributes;
using System;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Enums;

namespace Com.Zenvelin.MateFiles.Pages {
    /// <summary>
    /// 基元接口
    /// </summary>
    public interface IAtom : IBaseAtom, IDisposable {
        #region 属性

        /// <summary>
        /// 获取或设置当前基元是否在多选中
        /// </summary>
        bool IsMultiSelected { get; set; }

        /// <summary>
        /// 仅获取或设置当前基元是否是鼠标按下之前被选中
        /// </summary>
        bool IsMouseDownBeforSelect { set; get; }

        /// <summary>
        /// 获取或设置当前基元是否高亮
        /// </summary>
        bool IsHighlight { get; set; }
        /// <summary>
        /// Parameters of the page this element sits on. They can be set, so the element does not
        /// fix which page or page settings it uses.
        /// </summary>
        PageParameter PagePara { get; set; }
        /// <summary>
        /// Read-only here: callers cannot assign it through this contract and get whatever
        /// transform the implementer produces for the page.
        /// </summary>
        Transform PageTransform { get; }
        /// <summary>
        /// Settable flag that marks whether the element is on its first draw. Implementers decide
        /// when it is cleared.
        /// </summary>
        bool IsFirstDraw { get; set; }

        /// <summary>
        /// 原子属性
        /// </summary>
        new AtomAttribute AtomAttr { get; set; }

        /// <summary>
        /// 形状
        /// </summary>
        Shape Shape { get; set; }

        /// <summary>
        /// 可见性
        /// </summary>
        new Visibility Visibility { get; set; }

        /// <summary>
        /// 菜单类型
        /// </summary>
        MenuType MenuType { get; }

        #endregion

        #region 函数

        /// <summary>
        /// 调用视图渲染
        /// </summary>
        void InvalidateVisual();

        /// <summary>
        /// 当前基元是否等于指定基元
        /// </summary>
        /// <param name="atom"></param>
        /// <returns></returns>
        bool EqualAtom(IAtom atom);

        /// <summary>
        /// 更改颜色
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        bool ChangeColor(Color color);

        /// <summary>
        /// 是否在指定区域
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        bool HasMultisSelect(Rect rect);

        /// <summary>
        /// 指定区域是否在基元上
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="isFill"></param>
        /// <returns></returns>
        bool HasMultisSelect(Geometry geometry, bool isFill = false);

        /// <summary>
        /// 刷新Opera事件
        /// </summary>
        void RefleshOpera();
        #endregion
    }
}
