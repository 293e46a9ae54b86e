using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.SolidGeometry.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Model
{
    /// <summary>
    /// 立方体（长方体）：中心在原点，半边长为XHeight、YHeight、ZHeight。
    /// 6个面可填充并展开成平面图（后面不动，其余面绕与父面共有的棱翻开），12条棱可填色，背面的棱画成虚线。
    /// </summary>
    public class CubeViewModel : BaseGeometryViewModel
    {
        /// <summary>
        /// 面的名称，顺序即CacheAnimations的顺序
        /// </summary>
        private static readonly string[] FaceNames = { "Front", "Back", "Left", "Right", "Top", "Bottom" };

        /// <summary>
        /// 各面四个角的坐标符号（x,y,z）
        /// </summary>
        private static readonly int[][] FaceCorners =
        {
            new[] { -1, -1, 1, 1, -1, 1, 1, 1, 1, -1, 1, 1 },
            new[] { 1, -1, -1, -1, -1, -1, -1, 1, -1, 1, 1, -1 },
            new[] { -1, -1, -1, -1, -1, 1, -1, 1, 1, -1, 1, -1 },
            new[] { 1, -1, 1, 1, -1, -1, 1, 1, -1, 1, 1, 1 },
            new[] { -1, 1, 1, 1, 1, 1, 1, 1, -1, -1, 1, -1 },
            new[] { -1, -1, -1, 1, -1, -1, 1, -1, 1, -1, -1, 1 },
        };

        /// <summary>
        /// 四种展开图：每个面翻开时所连的父面（-1为不动的后面），顺序同FaceNames
        /// </summary>
        private static readonly int[][] Nets =
        {
            new[] { 5, -1, 1, 1, 1, 1 },
            new[] { 3, -1, 1, 1, 1, 1 },
            new[] { 3, -1, 1, 5, 1, 1 },
            new[] { 3, -1, 4, 5, 1, 1 },
        };

        /// <summary>
        /// 12条棱：两端的坐标符号与相邻两个面的法向
        /// </summary>
        private static readonly List<Vector3D[]> Edges = CreateEdges();

        private int _unfoldType = 1;

        public ObservableCollection<Visual3D> Lines { get; set; } = new ObservableCollection<Visual3D>();

        /// <summary>
        /// 展开图的序号（1到4）
        /// </summary>
        public int UnfoldType
        {
            get => _unfoldType;
            set
            {
                if (_unfoldType != value)
                {
                    _unfoldType = value;
                    UpdateAnimations();
                }
            }
        }

        public CubeViewModel()
        {
            UpdateLines();
            UpdateScale();
            UpdateRotation();
            UpdateAnimations();
            UpdateMode();
        }

        private static List<Vector3D[]> CreateEdges()
        {
            var edges = new List<Vector3D[]>();
            for (int axis = 0; axis < 3; axis++)
            {
                for (int s1 = -1; s1 <= 1; s1 += 2)
                {
                    for (int s2 = -1; s2 <= 1; s2 += 2)
                    {
                        var from = new double[3];
                        var to = new double[3];
                        var n1 = new double[3];
                        var n2 = new double[3];
                        int b = (axis + 1) % 3, c = (axis + 2) % 3;
                        from[axis] = -1;
                        to[axis] = 1;
                        from[b] = to[b] = n1[b] = s1;
                        from[c] = to[c] = n2[c] = s2;
                        edges.Add(new[] { ToVector(from), ToVector(to), ToVector(n1), ToVector(n2) });
                    }
                }
            }
            return edges;
        }

        private static Vector3D ToVector(double[] v) => new Vector3D(v[0], v[1], v[2]);

        private Point3D Scale3D(Vector3D sign) => new Point3D(sign.X * XHeight, sign.Y * YHeight, sign.Z * ZHeight);

        private Point3D Corner(int face, int k)
        {
            int[] c = FaceCorners[face];
            return new Point3D(c[k * 3] * XHeight, c[k * 3 + 1] * YHeight, c[k * 3 + 2] * ZHeight);
        }

        private Point3D Center(int face)
        {
            var sum = new Vector3D();
            for (int k = 0; k < 4; k++)
            {
                sum += (Vector3D)Corner(face, k);
            }
            return (Point3D)(sum / 4);
        }

        #region 棱
        private void UpdateLines()
        {
            for (int i = 0; i < Edges.Count; i++)
            {
                Point3D from = Scale3D(Edges[i][0]);
                Point3D to = Scale3D(Edges[i][1]);
                if (Lines.Count <= i)
                {
                    LineVisual3D line = GetLine3D(from, to, LineRadius, GeometryBursh.LineDefault, "Line" + i);
                    line.DefaultFill = GeometryBursh.LineDefault;
                    line.DownFunc = Line_DownFunc;
                    line.MoveAction = Line_MoveAction;
                    line.UpAction = Line_UpAction;
                    Lines.Add(line);
                }
                else
                {
                    UpdateLine3D(Lines[i], from, to, LineRadius);
                }
            }
        }

        private bool Line_DownFunc(object obj)
        {
            return Mode == GeometryMode.Fill && FillBrush != null && FillType != FillType.None;
        }

        private void Line_MoveAction(object obj, bool move)
        {
            Visual3DUtil.MoveAction(obj, FillBrush, move, null, out _);
        }

        private void Line_UpAction(object obj)
        {
            Visual3DUtil.UpAction(obj, FillBrush, LineColorChangeAction, IsExpand, IGeometry);
        }
        #endregion

        #region 面
        private bool Face_DownFunc(object obj)
        {
            return Mode == GeometryMode.Fill && FillBrush != null && FillType != FillType.Line;
        }

        private void Face_MoveAction(object obj, bool move)
        {
            Visual3DUtil.MoveAction(obj, FillBrush, move, Animations, out _);
        }

        private void Face_UpAction(object obj)
        {
            Visual3DUtil.UpAction(obj, FillBrush, PageColorChangeAction, IsExpand, IGeometry, Animations);
        }

        /// <summary>
        /// 首次创建6个面，之后按大小、展开进度和展开图更新各面的四个角
        /// </summary>
        private void UpdateAnimations()
        {
            if (CacheAnimations.Count == 0)
            {
                foreach (string name in FaceNames)
                {
                    var face = new CubeFaceVisual3D
                    {
                        Name = name,
                        ViewModel = this,
                        DownFunc = Face_DownFunc,
                        MoveAction = Face_MoveAction,
                        UpAction = Face_UpAction
                    };
                    Animations.Add(face);
                    CacheAnimations.Add(face);
                }
            }
            int[] net = Nets[_unfoldType >= 1 && _unfoldType <= Nets.Length ? _unfoldType - 1 : 0];
            var matrices = new Matrix3D?[FaceNames.Length];
            for (int face = 0; face < FaceNames.Length; face++)
            {
                Matrix3D matrix = GetFaceTransform(face, net, matrices);
                var corners = new Point3D[4];
                for (int k = 0; k < 4; k++)
                {
                    corners[k] = matrix.Transform(Corner(face, k));
                }
                (CacheAnimations[face] as CubeFaceVisual3D).Corners = corners;
            }
        }

        /// <summary>
        /// 面的变换：先绕与父面共有的棱翻开Duration×90度（远离父面的方向），再随父面一起变换
        /// </summary>
        private Matrix3D GetFaceTransform(int face, int[] net, Matrix3D?[] matrices)
        {
            if (matrices[face].HasValue)
                return matrices[face].Value;
            int parent = net[face];
            Matrix3D matrix = Matrix3D.Identity;
            if (parent >= 0)
            {
                var shared = Enumerable.Range(0, 4).Select(k => Corner(face, k))
                    .Where(p => Enumerable.Range(0, 4).Any(k => Corner(parent, k) == p)).ToList();
                Vector3D axis = shared[1] - shared[0];
                Point3D middle = shared[0] + axis / 2;
                var trialRotation = Matrix3D.Identity;
                trialRotation.RotateAt(new Quaternion(axis, 90), middle);
                double sign = Vector3D.DotProduct(trialRotation.Transform(Center(face)) - middle, Center(parent) - middle) < 0 ? 1 : -1;
                matrix.RotateAt(new Quaternion(axis, sign * 90 * Duration), middle);
                matrix.Append(GetFaceTransform(parent, net, matrices));
            }
            matrices[face] = matrix;
            return matrix;
        }
        #endregion

        /// <summary>
        /// 8个顶点，用于计算显示范围
        /// </summary>
        public List<Point3D> GetEdges()
        {
            var points = new List<Point3D>();
            for (int i = 0; i < 8; i++)
            {
                points.Add(new Point3D((i & 1) == 0 ? -XHeight : XHeight, (i & 2) == 0 ? -YHeight : YHeight, (i & 4) == 0 ? -ZHeight : ZHeight));
            }
            return points;
        }

        protected override void OnHeightChanged()
        {
            UpdateLines();
            UpdateScale();
            UpdateAnimations();
        }

        protected override void OnDurationChanged(double duration)
        {
            UpdateAnimations();
        }

        protected override void UpdateGeometry()
        {
            UpdateLines();
            UpdateAnimations();
            UpdateScale();
        }

        protected override void UpdateMode()
        {
            base.UpdateMode();
            if (GeometryMode.Fill != Mode && GeometryMode.Model != Mode)
            {
                Visual3DUtil.UpdateVisible(Lines, Visibility.Visible);
                Visual3DUtil.UpdateVisible(Animations, Visibility.Visible);
            }
            foreach (Visual3D item in Animations)
            {
                (item as IDynamicVisual3D).ShowInner = Mode == GeometryMode.Fill;
            }
        }

        protected override void UndoRedoFill(Brush brush, string name)
        {
            foreach (BaseVisual3D face in CacheAnimations)
            {
                if (face.Name.Equals(name))
                {
                    face.MainBrush = face.DefaultFill = brush;
                    // 透明的面放在最后绘制
                    Animations.Remove(face);
                    if (BrushUtil.IsTransparent(brush))
                        Animations.Add(face);
                    else
                        Animations.Insert(0, face);
                    return;
                }
            }
            foreach (BaseVisual3D line in Lines)
            {
                if (line.Name.Equals(name))
                {
                    line.MainBrush = line.DefaultFill = brush;
                    return;
                }
            }
        }

        /// <summary>
        /// 背向相机的两个面之间的棱画成虚线
        /// </summary>
        public override void UpdateGeometryVisiblity()
        {
            if (IGeometry == null || !Viewport3DUtil.TryGetOrthographicCamera(IGeometry.MainViewport, out var camera))
                return;
            Vector3D look = camera.LookDirection;
            for (int i = 0; i < Edges.Count && i < Lines.Count; i++)
            {
                bool hidden = Vector3D.DotProduct(Edges[i][2], look) > 1e-9 && Vector3D.DotProduct(Edges[i][3], look) > 1e-9;
                (Lines[i] as LineVisual3D).Dotted = hidden;
            }
        }
    }
}
