/*
 * Lists undoable operation kinds; the rotate controls record RotateGeometry and RotatePoint
 * operations.
 */
using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.PlainGeometry.Utils
{
    public enum OperationType
    {
        ChangeAngleVisible = 0,
        ChangeColor,
        ChangeLineStyle,
        DragGeometry,
        DragPoint,
        ScaleGeometry,
        RotateGeometry,
        RotatePoint,
        DragPointInPie,
        /// <summary>
        /// Scale, Rotate and AdjustLocation are aliases that share the values of earlier members.
        /// </summary>
        Scale = ScaleGeometry,
        Rotate = RotateGeometry,
        AdjustLocation = DragGeometry,
    }
}
