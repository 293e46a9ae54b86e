/*
 * Draws a sphere handle in a 3D viewport and turns mouse drags into changes of Value along
 * Direction. The constructor builds the materials and meshes, then groups the main sphere with a
 * small hotspot sphere as the visual's model. Down must run before Move: it fixes the hit plane
 * from the camera and Direction, and records the starting point on the drag axis. Each Move casts
 * the mouse onto that same plane and takes the nearest point on the axis. It adds the projected
 * step to Value and stores the new point for the next Move.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    public class SphereVisual3D : BaseVisual3D
    {
        #region 属性
        /// <summary>
        /// Local-space point on the drag axis from the last Down or Move; each Move measures its
        /// step from here.
        /// </summary>
        Point3D lastPoint;
        /// <summary>
        /// Position, Radius, Hotspot and Direction all register OnGeometryDataChanged as their
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyPropertyEx.Register<Point3D, SphereVisual3D>(
                "Position", new Point3D(0, 0, 0), OnGeometryDataChanged);

        public static readonly DependencyProperty RadiusProperty =
           DependencyPropertyEx.Register<double, SphereVisual3D>(
               "Radius", 1.0, OnGeometryDataChanged);

        public static readonly DependencyProperty HotspotProperty =
            DependencyPropertyEx.Register<bool, SphereVisual3D>(
                "Hotspot", true, OnGeometryDataChanged);

        public static DependencyProperty DirectionProperty =
                 DependencyPropertyEx.Register<Vector3D, SphereVisual3D>(
                     "Direction", new Vector3D(), OnGeometryDataChanged);

        /// <summary>
        /// Value has no change callback, so setting it does not rebuild the meshes; it binds
        /// two-way by default, so a bound source receives every drag step.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
            "Value",
            typeof(double),
            typeof(SphereVisual3D),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        ///     获取或设置 切面的中心
        /// </summary>
        /// <value> </value>
        /// <returns> </returns>
        public Point3D Position
        {
            get => (Point3D)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }
        /// <summary>
        ///     获取或设置 圆的半径
        /// </summary>
        /// <value> </value>
        /// <returns> </returns>
        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }
       
        /// <summary>
        ///     获取或设置 是否热点
        /// </summary>
        /// <value> </value>
        /// <returns> </returns>
        public bool Hotspot
        {
            get => (bool)GetValue(HotspotProperty);
            set => SetValue(HotspotProperty, value);
        }
      
        /// <summary>
        ///     获取或设置 到沿着该边方向移动
        /// </summary>
        /// <value> </value>
        /// <returns> </returns>
        public Vector3D Direction
        {
            get => (Vector3D)GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }
        /// <summary>
        ///     获取或设置 变换后的x
        /// </summary>
        /// <value> </value>
        /// <returns> </returns>
        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        #endregion

        #region 拉伸和形变
        public Operation Operation { get; set; }
        public Recode<Vector3D> Recode { get; set; }
        public bool InOperating { get; set; }
        #endregion

        /// <summary>
        /// The cast gives null when the viewport's camera is not a ProjectionCamera, and Down reads
        /// LookDirection from this property.
        /// </summary>
        public ProjectionCamera Camera => ParentViewport.Camera as ProjectionCamera;

        /// <summary>
        /// Set in Down and reused unchanged by every Move, so the drag plane stays fixed even if
        /// the camera turns during a drag.
        /// </summary>
        private Vector3D HitPlaneNormal { get; set; }

        /// <summary>
        /// Down and Move read the camera and the mouse position through this, so the visual must
        /// sit inside a Viewport3D.
        /// </summary>
        private Viewport3D ParentViewport => Visual3DHelper.GetViewport3D(this);

        private readonly GeometryModel3D _hotspotBands = new GeometryModel3D();

        public SphereVisual3D()
        {
            // Materials and meshes are set before the group is built, so MainBands and the hotspot
            // already carry geometry when they become the visual's model.
            BrushChanged();
            GeometryChanged();

            Model3DGroup group = new Model3DGroup();
            group.Children.Add(this.MainBands);
            group.Children.Add(_hotspotBands);

            Visual3DModel = group;
        }

        /// <summary>
        /// 初始化点
        /// </summary>
        /// <param name="p">鼠标位置，为空时取当前鼠标位置</param>
        public void Down(Point? p=null)
        {
            //球变换后的变换 世界空间
            var dl = Visual3DUtil.ToWorld(this, Direction);
            //相机x面(xy面)的法向量
            var normal = Vector3D.CrossProduct(Camera.LookDirection, dl);
            //球的所有中心
            var position = Visual3DUtil.ToWorld(this, Position);
            // The first cross product is perpendicular to both the view direction and the axis.
            // Crossing it with the axis again gives a normal whose plane contains the axis and
            // faces the camera as squarely as such a plane can, so mouse rays meet it at a steep
            // angle.
            HitPlaneNormal = Vector3D.CrossProduct(normal, dl);

            // With no point passed in, the current mouse position relative to the parent viewport
            // is used.
            p = p ?? Mouse.GetPosition(ParentViewport);
            //获取移动坐标 局部位置
            Point3D? ray4 = GetNearestPoint(p.Value, position, HitPlaneNormal);

            // If the mouse ray misses the plane, lastPoint keeps its earlier value.
            if (!ray4.HasValue) return;

            var ray3 = Visual3DUtil.ToLocal(this, ray4.Value);
            lastPoint = ray3;
        }
        public void Move(Point? p = null)
        {
            // Move does nothing unless this visual holds mouse capture.
            if (IsMouseCaptured)
            {
                var position = Visual3DUtil.ToWorld(this, Position);
                //鼠标当前位置 当前局部坐标

                p = p ?? Mouse.GetPosition(ParentViewport);
                Point3D? ray4 = GetNearestPoint(p.Value, position, HitPlaneNormal);

                if (!ray4.HasValue) return;
                var ray3 = Visual3DUtil.ToLocal(this, ray4.Value);

                var point = ray3;


                // The step added to Value is the dot product of the axis displacement since
                // lastPoint with Direction, so a non-unit Direction scales it. For example,
                // Direction (2,0,0) and a move from (0,0,0) to (0.3,0,0) add 0.6.
                var canMove = true;
                // When Value is exactly 4, the step is allowed only if the point is below Position
                // on at least one local axis. With Position (0,0,0), the point (0.5,-0.2,0) passes
                // through its Y component, while (0.3,0,0.1) is blocked.
                if (this.Value == 4)
                {
                   
                    canMove = false;
                    var dir = point - Position;
                    if (dir.X != 0 && dir.X < 0)
                    {
                        canMove = true;
                    }
                    else if (dir.Y != 0 && dir.Y < 0)
                    {
                        canMove = true;
                    }
                    else if (dir.Z != 0 && dir.Z < 0)
                    {
                        canMove = true;
                    }

                }
                //点移动
                if (canMove)
                {
                    //获取移动的距离 局部空间
                    var dir = Visual3DUtil.ToLocal(this, ray4.Value) - this.lastPoint;
                    //沿着dl方向移动  
                    this.Value += Vector3D.DotProduct(dir, Direction);
                }
                // lastPoint is refreshed even when the step was blocked, so blocked movement is
                // dropped rather than added later.
                ray4 = GetNearestPoint(p.Value, position, HitPlaneNormal);
                if (ray4.HasValue)
                {
                    
                    this.lastPoint = Visual3DUtil.ToLocal(this, ray4.Value);
                }
            }
        }
      
        private Point3D? GetNearestPoint(Point position, Point3D hitPlaneOrigin, Vector3D hitPlaneNormal)
        {
            var pLocal = GetHitPlanePoint(position, hitPlaneOrigin, hitPlaneNormal);
            // Null means the mouse ray does not meet the hit plane, and both Down and Move then
            // skip the step.
            if (!pLocal.HasValue) return null; //不相交

            var position1 = Visual3DUtil.ToWorld(this, this.Position);
            var dl = Visual3DUtil.ToWorld(this, this.Direction);//点击后是沿着的边方向

            // Projects the plane point onto the line through the world Position along the world
            // Direction, so only motion along the axis counts.
            return new Ray3D(position1, dl).GetNearest(pLocal.Value);
        }
        /// <summary>
        /// 获取平面坐标系的投影点
        /// </summary>
        /// <param name="p"></param>
        /// <param name="hitPlaneOrigin">球的所有中心</param>
        /// <param name="hitPlaneNormal"></param>
        /// <returns></returns>
        protected virtual Point3D? GetHitPlanePoint(Point p, Point3D hitPlaneOrigin, Vector3D hitPlaneNormal) =>
           Viewport3DHelper.UnProject(ParentViewport, p, hitPlaneOrigin, hitPlaneNormal);


        /// <summary>
        /// 球体
        /// </summary>
        public override void GeometryChanged()
        {
            var builder = new MeshBuilder();
            // The 32 by 32 divisions set the sphere's smoothness; the center and radius come from
            // the dependency properties.
            builder.AddSphere(Position, Radius, 32, 32);


            var hotspotBuilder = new MeshBuilder();
            // With Hotspot off the builder stays empty, so assigning its mesh clears any earlier
            // hotspot.
            if (Hotspot)
            {
                // The hotspot's radius is fixed at 0.12 and does not follow Radius.
                hotspotBuilder.AddSphere(Position, 0.12, 32, 32);
            }

            // ToMesh(true) freezes each mesh before it is assigned.
            MainBands.Geometry = builder.ToMesh(true);
            _hotspotBands.Geometry = hotspotBuilder.ToMesh(true);
        }
        /// <summary>
        /// 球的样式
        /// </summary>
        public override void BrushChanged()
        {
            MainBands.Material = MaterialHelper.CreateMaterial(MainBrush, null, null, 1.0, 0);
            // Using the same material on back faces keeps the sphere colored when seen from
            // inside.
            this.MainBands.BackMaterial = this.MainBands.Material;

            
            // The hotspot gets a fully transparent color, so it adds no visible tint over the main
            // sphere.
            this._hotspotBands.Material = MaterialHelper.CreateMaterial(Brushes.Transparent.Color, 0);
            this._hotspotBands.BackMaterial = this._hotspotBands.Material;
        }
    }
}
