using System.Windows.Input;
using RG.WPF.PlainGeometry.Controls;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    /// <summary>
    /// 选中框: 平面几何卡片用共用的 SizeGrip 框 (由卡片自己设置), 其它图元在选中时自己画选中框
    /// </summary>
    public class SizeGripContext
    {
        public WhiteBoardCanvas OwnerCanvas { get; set; }

        /// <summary>
        /// 收起平面几何的共用选中框
        /// </summary>
        public void ClearSizeGrip()
        {
            SizeGrip.Instance.Target = null;
        }

        /// <summary>
        /// 选中变化后刷新选中框; captureMouse 时按住鼠标拖动的操作继续交给画布
        /// </summary>
        public void OnSelectionChanged(bool captureMouse)
        {
            ClearSizeGrip();
            var atom = OwnerCanvas?.SelectAtom;
            if (atom == null)
            {
                return;
            }
            atom.IsSelected = true;
            atom.InvalidateVisual();
            if (captureMouse && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                OwnerCanvas.CaptureMouse();
            }
        }
    }
}
