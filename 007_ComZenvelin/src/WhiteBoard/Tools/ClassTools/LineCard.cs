/*
 * Card for a straight line, built on BasePlainGeometryCard. Its three constructors differ only in
 * how the PlainLine is made and in which base constructor receives it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.MateFiles.Pages;
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 画直线以后的情况
    /// </summary>
    public class LineCard : BasePlainGeometryCard
    {
        /// <summary>
        /// Drawing passes parameter.Scal.Width to PlainLine, while loading from BasePlainSaveInfo
        /// passes 1. Copying builds the line from hotPoints[0] and hotPoints[1], so that list needs
        /// at least two points.
        /// </summary>
        public LineCard(WhiteBoardCanvas owner, PageParameter parameter)
            : base(new PlainLine(parameter.Scal.Width), owner, parameter)
        {
        }

        /// <summary>
        /// 文件读取线段
        /// </summary>
        public LineCard(BasePlainSaveInfo info
        , WhiteBoardCanvas owner
        , PageParameter parameter
        , Point location) : base(new PlainLine(1), info, owner, parameter, location)
        {
        }

        /// <summary>
        /// 弹性材料复制直线
        /// </summary>
        public LineCard(WhiteBoardCanvas owner
            , PageParameter parameter
            , Point location
            , List<Point> hotPoints
            , Brush brush) : base(new PlainLine(hotPoints[0], hotPoints[1]), owner, parameter, location, brush)
        {
        }
    }
}
