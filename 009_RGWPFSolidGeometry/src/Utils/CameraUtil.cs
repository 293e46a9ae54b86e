using System;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Utils
{
    /// <summary>
    /// 正交相机的操作：复位、对准、宽度、方向、绕轴旋转。相机总是看向“目标点”（Position + LookDirection）。
    /// </summary>
    public static class CameraUtil
    {
        /// <summary>
        /// 初始视角：从右前上方看向原点
        /// </summary>
        private static readonly Vector3D DefaultViewDirection = new Vector3D(-0.4, -0.35, -1);

        /// <summary>
        /// 恢复到初始视角，宽度取视区宽度（每100像素1个单位）
        /// </summary>
        public static void Reset(OrthographicCamera camera, double lookLength, Viewport3D viewport)
        {
            Reset(camera, lookLength, viewport.ActualWidth / 100);
        }

        /// <summary>
        /// 恢复到初始视角，目标为原点；width不大于0时保留原宽度
        /// </summary>
        public static void Reset(OrthographicCamera camera, double lookLength, double width)
        {
            Vector3D look = DefaultViewDirection;
            look.Normalize();
            look *= lookLength;
            Update(camera, new Vector3D(0, 1, 0), look, new Point3D() - look);
            UpdateWidth(camera, width);
        }

        public static void UpdateWidth(OrthographicCamera camera, Viewport3D viewport)
        {
            UpdateWidth(camera, viewport.ActualWidth / 100);
        }

        /// <summary>
        /// 更新相机宽度（不大于0时不变）
        /// </summary>
        public static void UpdateWidth(OrthographicCamera camera, double width)
        {
            if (width > 0 && !double.IsInfinity(width))
            {
                camera.Width = width;
            }
        }

        /// <summary>
        /// 对准原点
        /// </summary>
        public static void Target(OrthographicCamera camera)
        {
            camera.Position = new Point3D() - camera.LookDirection;
        }

        /// <summary>
        /// 对准包围盒的中心
        /// </summary>
        public static void Target(OrthographicCamera camera, Rect3D rect)
        {
            if (rect.IsEmpty)
            {
                Target(camera);
                return;
            }
            var center = new Point3D(rect.X + rect.SizeX / 2, rect.Y + rect.SizeY / 2, rect.Z + rect.SizeZ / 2);
            camera.Position = center - camera.LookDirection;
        }

        /// <summary>
        /// 更新方向，保持目标点不变；up会被调整为与look垂直
        /// </summary>
        public static void Update(OrthographicCamera camera, Vector3D up, Vector3D look)
        {
            Point3D target = camera.Position + camera.LookDirection;
            Update(camera, up, look, target - look);
        }

        public static void Update(OrthographicCamera camera, Vector3D up, Vector3D look, Point3D position)
        {
            if (look.LengthSquared == 0)
                return;
            // 去掉up在look方向上的分量
            Vector3D trueUp = up - look * (Vector3D.DotProduct(up, look) / look.LengthSquared);
            if (trueUp.LengthSquared > 1e-12)
            {
                trueUp.Normalize();
                camera.UpDirection = trueUp;
            }
            camera.LookDirection = look;
            camera.Position = position;
        }

        /// <summary>
        /// 绕经过目标点的轴转动相机，几何体看起来转过angle度
        /// </summary>
        public static void RotateTurntable(OrthographicCamera camera, double angle, Vector3D axis)
        {
            if (axis.LengthSquared == 0 || angle == 0)
                return;
            var matrix = Matrix3D.Identity;
            matrix.Rotate(new Quaternion(axis, -angle));
            Update(camera, matrix.Transform(camera.UpDirection), matrix.Transform(camera.LookDirection));
        }

        /// <summary>
        /// 相机的角度（度）：X俯仰、Y水平转角、Z侧倾
        /// </summary>
        public static Point3D GetRotateAngle(OrthographicCamera camera)
        {
            Vector3D look = camera.LookDirection;
            if (look.LengthSquared == 0)
                return new Point3D();
            look.Normalize();
            double pitch = Math.Asin(Math.Max(-1, Math.Min(1, -look.Y))) * 180 / Math.PI;
            double yaw = Math.Atan2(-look.X, -look.Z) * 180 / Math.PI;
            // 侧倾：up与“竖直平面内的上方”之间的夹角
            Vector3D right = Vector3D.CrossProduct(look, new Vector3D(0, 1, 0));
            double roll = 0;
            if (right.LengthSquared > 1e-12)
            {
                right.Normalize();
                Vector3D levelUp = Vector3D.CrossProduct(right, look);
                roll = Math.Atan2(Vector3D.DotProduct(camera.UpDirection, right), Vector3D.DotProduct(camera.UpDirection, levelUp)) * 180 / Math.PI;
            }
            return new Point3D(pitch, yaw, roll);
        }
    }
}
