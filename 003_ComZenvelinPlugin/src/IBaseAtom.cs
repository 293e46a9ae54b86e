using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// Shape contract for drawable items; implementers own their resources and release them in
    /// Dispose.
    /// </summary>
    public interface IBaseAtom : IDisposable
    {
        string Id { get; set; }
        Point Location { get; set; }
        double Height { get; set; }
        double Width { get; set; }
        /// <summary>
        /// Derived from Location, Width and Height, so it has no setter.
        /// </summary>
        Rect Bound { get; }
        Thickness MarginBound { get; }
        bool IsSelected { get; set; }
        /// <summary>
        /// 名称，系统内置图形为名称，用户自定义图形为内容
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 是否已改变过
        /// </summary>
        bool Dirty { get; set; }

        /// <summary>
        /// Scaling is kept apart from Rotate, which holds a clockwise angle.
        /// </summary>
        Matrix ScaleMatrix { get; set; }
        /// <summary>
        /// 是否可以调整大小
        /// </summary>
        bool Resizable { get; }
        /// <summary>
        /// 等比例缩放
        /// </summary>
        bool KeepScale { get; }
        /// <summary>
        /// 是否可以旋转
        /// </summary>
        bool CanRotate { get; }
        /// <summary>
        /// 可以改变路径
        /// </summary>
        bool CanTransPoint { get; }

        /// <summary>
        /// 顺时针角度
        /// </summary>
        double Rotate { get; set; }
        /// <summary>
        /// Returns an IBaseAtom, so callers editing a copy must not share state with the source.
        /// </summary>
        IBaseAtom Clone();

        /// <summary>
        /// 测量点是否在自己上，确定鼠标选择范围
        /// 1)该方法不仅仅是包含判断，而是一个击中测试，如果要实现准确的点选中，该方法内部应该要判断该点在实际的边框路径包含的范围内
        /// 2)如果要实现包含框选，包含判断外还应该有一个新的方法，以实现完全包含在外边框的实现
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        int HitShape(Point point);

       
        /// <summary>
        /// MOVE至新位置
        /// </summary>
        /// <param name="newRect"></param>
        void MoveTo(Rect newRect, int index = 0);
    }
}
