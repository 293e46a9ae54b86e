using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// 立方体的一个面：四个角由视图模型按展开进度算好后给出
    /// </summary>
    class CubeFaceVisual3D : IDynamicVisual3D
    {
        private Point3D[] _corners = new Point3D[4];

        /// <summary>
        /// 四个角（按边的顺序）
        /// </summary>
        public Point3D[] Corners
        {
            get => _corners;
            set
            {
                _corners = value;
                GeometryChanged();
            }
        }

        protected override void UpdateGeometry(bool animation = false)
        {
            var face = new MeshGeometry3D();
            var meshBuilder = new MeshBuilder();
            if (ShowBorder)
            {
                for (int i = 0; i < 4; i++)
                {
                    meshBuilder.AddCylinder(_corners[i], _corners[(i + 1) % 4], Diameter, 8);
                }
            }
            // 透明且不在填充模式时不生成面，不挡住点击
            if (ShowInner || !BrushUtil.IsTransparent(MainBrush))
            {
                face.Positions = new Point3DCollection(_corners);
                face.TriangleIndices = new Int32Collection(new[] { 0, 1, 2, 0, 2, 3 });
            }
            MainBands.Geometry = face;
            LineBands.Geometry = meshBuilder.ToMesh(true);
        }
    }
}
