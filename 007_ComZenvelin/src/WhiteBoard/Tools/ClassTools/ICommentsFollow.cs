using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard.Enums;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools {
    /// <summary>
    /// 批注跟随接口
    /// </summary>
    public interface ICommentsFollow {
        /// <summary>
        /// 合并类型
        /// </summary>
        int EditType { set; get; }
        /// <summary>
        /// 外框
        /// </summary>
        RectangleGeometry OutLine { get; }
        /// <summary>
        /// 所拥有的基元集合
        /// </summary>
        List<IAtom> UnionAtoms { set; get; }
        /// <summary>
        /// 所拥有的基元ID集合
        /// </summary>
        List<string> UnionAtom { set; get; }
        /// <summary>
        /// 正在执行释放动画
        /// </summary>
        bool IsDisposing { set; get; }
        /// <summary>
        /// Canvas this follower belongs to. It is settable, so the follower can be attached to a
        /// canvas after it is created. The interface offers both the element list UnionAtoms and
        /// the id list UnionAtom, each with a public setter, and nothing here keeps the two in
        /// step. Code that replaces one list should update the other too.
        /// </summary>
        WhiteBoardCanvas Owner { set; get; }

        /// <summary>
        /// 检测是否可合并
        /// </summary>
        bool CheckUnion(IAtom atom);

        /// <summary>
        /// 增加基元
        /// </summary>
        bool AddLineAtom(IAtom atom);

        /// <summary>
        /// 删除基元
        /// </summary>
        /// <param name="atom"></param>
        void RemoveLineAtom(IAtom atom);

        /// <summary>
        /// 移除所有的Atom
        /// </summary>
        void RemoveAllUnionAtom();

        /// <summary>
        /// 移动
        /// </summary>
        /// <param name="vector"></param>
        /// <param name="scale"></param>
        /// <param name="scaleCenter"></param>
        /// <param name="rotateCenter"></param>
        /// <param name="index"></param>
        /// <param name="angle"></param>
        void Translate(Vector vector, double scale, Point scaleCenter, Point rotateCenter, int index, double angle);

    }
}
