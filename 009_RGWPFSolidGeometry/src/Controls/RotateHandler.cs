using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// 球形自由旋转：Execute后，拖动时按移动量绕目标点转动控制器的相机（左右绕屏幕竖轴，上下绕屏幕横轴）
    /// </summary>
    public class RotateHandler
    {
        /// <summary>
        /// 每像素转过的角度
        /// </summary>
        private const double DegreesPerPixel = 0.5;

        private readonly CameraController _controller;
        private readonly bool _inverse;

        /// <summary>
        /// 上一个位置，NaN表示尚未开始
        /// </summary>
        public Point LastPoint { get; set; } = new Point(double.NaN, double.NaN);

        /// <summary>
        /// 开始后先忽略的移动次数（只记录位置，避免按下时的抖动造成跳变）
        /// </summary>
        public int DeltaCount { get; set; }

        /// <summary>
        /// 只跟随这个触笔，-1为鼠标
        /// </summary>
        public int StylusId { get; set; } = -1;

        /// <param name="controller">相机控制器</param>
        /// <param name="inverse">是否反向转动</param>
        public RotateHandler(CameraController controller, bool inverse)
        {
            _controller = controller;
            _inverse = inverse;
        }

        /// <summary>
        /// 开始跟随移动，直到抬起或失去捕获
        /// </summary>
        public void Execute()
        {
            _controller.MouseMove -= OnMouseMove;
            _controller.MouseMove += OnMouseMove;
            _controller.MouseUp -= OnMouseUp;
            _controller.MouseUp += OnMouseUp;
            if (StylusId == -1)
                _controller.CaptureMouse();
            else
                _controller.CaptureStylus();
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (StylusId != -1 && (e.StylusDevice == null || e.StylusDevice.Id != StylusId))
                return;
            Point current = e.GetPosition(_controller);
            Point last = LastPoint;
            LastPoint = current;
            if (double.IsNaN(last.X) || DeltaCount-- > 0)
                return;
            Vector delta = current - last;
            if (delta.Length == 0 || !(_controller.Camera is OrthographicCamera camera))
                return;
            Vector3D look = camera.LookDirection;
            Vector3D right = Vector3D.CrossProduct(look, camera.UpDirection);
            if (right.LengthSquared == 0)
                return;
            right.Normalize();
            Vector3D up = Vector3D.CrossProduct(right, look);
            up.Normalize();
            // 拖动方向在屏幕上的垂线就是转轴：向右拖绕up转，向下拖绕right转
            Vector3D axis = up * delta.X + right * delta.Y;
            double angle = delta.Length * DegreesPerPixel * (_inverse ? -1 : 1);
            CameraUtil.RotateTurntable(camera, angle, axis);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _controller.MouseMove -= OnMouseMove;
            _controller.MouseUp -= OnMouseUp;
            if (_controller.IsMouseCaptured)
                _controller.ReleaseMouseCapture();
            if (_controller.IsStylusCaptured)
                _controller.ReleaseStylusCapture();
        }
    }
}
