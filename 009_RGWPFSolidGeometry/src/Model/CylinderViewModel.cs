/*
 * Models a cylinder of radius XHeight between rings at -YHeight and +YHeight. UpdatePeaks samples
 * both rings into index-aligned point lists, then UpdateAnnulus creates or repositions two side
 * lines, two clickable rings and their dotted companions. UpdateAnimations keeps the body, bottom
 * circle and top circle in CacheAnimations at indexes 0, 1 and 2, which other methods index
 * directly. UpdateGeometryVisiblity finds the ring point nearest the camera, stores it as
 * _proximalRatio and recomputes the dotted flags before repositioning. Fill handlers recolour a
 * picked visual and copy the brush to its paired dotted ring and circle animation, and
 * UndoRedoFill repeats that pairing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.SolidGeometry.Utils;

namespace RG.WPF.SolidGeometry.Model
{
    public class CylinderViewModel : BaseGeometryViewModel
    {
        /// <summary>
        /// Spacing between neighbouring sampled ring points. UpdatePeaks divides the circumference
        /// by it to get the point count, and the ring visuals receive it as LineLength.
        /// </summary>
        private double _lineLength = BaseGeometryViewModel.InitLineLength;
        /// <summary>
        /// Position of the ring point nearest the camera, as a fraction of the point count in [0,
        /// 1). It is 0.25 until UpdateGeometryVisiblity first measures it.
        /// </summary>
        private double _proximalRatio = 0.25;
        /// <summary>
        /// Dotted flags for the bottom and top rings, recomputed from the screen projection in
        /// UpdateAnnulusDottedStatus and passed to the ring visuals as DottedStatus.
        /// </summary>
        private bool _annulusDottedStatus = true;
        private bool _upAnnulusDottedStatus = true;
        /// <summary>
        /// Sampled bottom and top ring points; both lists always have the same length and are
        /// index-aligned. X, Y and Z hold the position and W holds the point's rotation angle, and
        /// UpdatePeaks replaces both collections rather than clearing them.
        /// </summary>
        private ObservableCollection<Quaternion> _circlePoints = new ObservableCollection<Quaternion>();
        private ObservableCollection<Quaternion> _upCirclePoints = new ObservableCollection<Quaternion>();
        /// <summary>
        /// Names of the two clickable rings; the fill handlers compare the sender's Name with
        /// UpAnnulusName to pick index 1 (top) instead of 0 (bottom).
        /// </summary>
        private static readonly string UpAnnulusName = "upAnnulu";
        private static readonly string DownAnnulusName = "downAnnulu";
        /// <summary>
        /// Filled once by UpdateAnnulus: LineAnnulus holds the two side lines, Annulus the bottom
        /// and top clickable rings, and DottedAnnulus their Type 3 companions at the same indexes.
        /// </summary>
        public ObservableCollection<Visual3D> LineAnnulus { get; set; } = new ObservableCollection<Visual3D>();
        public ObservableCollection<Visual3D> DottedAnnulus { get; set; } = new ObservableCollection<Visual3D>();
        public ObservableCollection<Visual3D> Annulus { get; set; } = new ObservableCollection<Visual3D>();
        private List<Visual3D> _totalAnnulus;

        public CylinderViewModel()
        {
            HasZ = false;
            // UpdatePeaks must run first, since it builds the points and, through UpdateAnnulus,
            // creates the lines and rings; UpdateAnimations then creates the three cached
            // animations that later methods index directly.
            UpdatePeaks();
            UpdateScale();
            UpdateRotation();
            UpdateAnimations();
            UpdateMode();
        }

        /// <summary>
        /// Built on first read from the lines and rings then present, and cached. Those visuals are
        /// afterwards only updated in place, but items later added to or removed from the source
        /// collections are not reflected.
        /// </summary>
        public List<Visual3D> TotalAnnulus
        {
            get
            {
                if (_totalAnnulus == null)
                {
                    _totalAnnulus = new List<Visual3D>();
                    _totalAnnulus.AddRange(LineAnnulus);
                    _totalAnnulus.AddRange(Annulus);
                }
                return _totalAnnulus;
            }
        }

        /// <summary>
        /// The first call creates the body, bottom circle and top circle in that order. Later calls
        /// push the current height and radius into them and rebuild each geometry unless its
        /// IsGeometryUpdate flag is set; the flag is cleared either way, so it suppresses just one
        /// rebuild.
        /// </summary>
        public void UpdateAnimations()
        {
            if (Animations.Count == 0)
            {
                CylinderDynamicVisual3D visual3D = GetCylinder("CylinderDynamic");
                Animations.Add(visual3D);
                CacheAnimations.Add(visual3D);
                // The bottom circle sits at -YHeight with angle -90 and the top one at +YHeight
                // with angle 90, matching the two point rings built in UpdatePeaks.
                CircleDynamic2Visual3D visual3D2 = GetCircle("downCircleDynamic", -this.YHeight, -90);
                Animations.Add(visual3D2);
                CacheAnimations.Add(visual3D2);
                CircleDynamic2Visual3D visual3D3 = GetCircle("upCircleDynamic", this.YHeight, 90);
                Animations.Add(visual3D3);
                CacheAnimations.Add(visual3D3);
            }
            else
            {
                CylinderDynamicVisual3D cylinderDynamicVisual3D = CacheAnimations[0] as CylinderDynamicVisual3D;
                cylinderDynamicVisual3D.YHeight = this.YHeight;
                cylinderDynamicVisual3D.Radius = this.XHeight;
                if (!cylinderDynamicVisual3D.IsGeometryUpdate)
                {
                    cylinderDynamicVisual3D.GeometryChanged();
                }
                cylinderDynamicVisual3D.IsGeometryUpdate = false;

                CircleDynamic2Visual3D circleDynamic2Visual3D = CacheAnimations[1] as CircleDynamic2Visual3D;
                circleDynamic2Visual3D.YHeight = -this.YHeight;
                circleDynamic2Visual3D.Radius = this.XHeight;
                if (!circleDynamic2Visual3D.IsGeometryUpdate)
                {
                    circleDynamic2Visual3D.GeometryChanged();
                }
                circleDynamic2Visual3D.IsGeometryUpdate = false;

                CircleDynamic2Visual3D circleDynamic2Visual3D2 = CacheAnimations[2] as CircleDynamic2Visual3D;
                circleDynamic2Visual3D2.YHeight = this.YHeight;
                circleDynamic2Visual3D2.Radius = this.XHeight;
                if (!circleDynamic2Visual3D2.IsGeometryUpdate)
                {
                    circleDynamic2Visual3D2.GeometryChanged();
                }
                circleDynamic2Visual3D2.IsGeometryUpdate = false;
            }
        }

        #region cylinder

        /// <summary>
        /// Picking the body is allowed only in Fill mode with a brush chosen and a fill type other
        /// than Line; the circle handlers use the same test.
        /// </summary>
        private bool Cylinder_DownFunc(object obj)
        {
            return this.Mode == GeometryMode.Fill && this.FillBrush != null && FillType != FillType.Line;
        }

        private void Cylinder_MoveAction(object obj, bool move)
        {
            // The out brush is unused here; only the ring handler forwards it.
            Visual3DUtil.MoveAction(obj, FillBrush, move, Animations, out var brush);
        }

        private void Cylinder_UpAction(object obj)
        {
            // The body reports through PageColorChangeAction, whereas both circles and both rings
            // use LineColorChangeAction.
            Visual3DUtil.UpAction(obj, FillBrush, PageColorChangeAction, IsExpand, IGeometry, Animations);
        }

        private CylinderDynamicVisual3D GetCylinder(string name)
        {
            return new CylinderDynamicVisual3D
            {
                YHeight = this.YHeight,
                Radius = this.XHeight,
                Name = name,
                ViewModel = this,
                DownFunc = new Func<object, bool>(Cylinder_DownFunc),
                MoveAction = new Action<object, bool>(Cylinder_MoveAction),
                UpAction = new Action<object>(Cylinder_UpAction)

            };
        } 

        #endregion cylinder

        #region circle

        private bool Circle_DownFuncc(object obj)
        {
            return this.Mode == GeometryMode.Fill && this.FillBrush != null && FillType != FillType.Line;
        }

        private void Circle_MoveAction(object obj, bool move)
        {
            Visual3DUtil.MoveAction(obj, FillBrush, move, Animations, out var brush);
        }

        private void Circle_UpAction(object obj)
        {
            Visual3DUtil.UpAction(obj, FillBrush, LineColorChangeAction, IsExpand, IGeometry, Animations);
        }

        /// <summary>
        /// y is the circle's height (±YHeight) and angle its orientation; the radius always follows
        /// XHeight.
        /// </summary>
        private CircleDynamic2Visual3D GetCircle(string name, double y, double angle)
        {
            return new CircleDynamic2Visual3D
            {
                YHeight = y,
                Radius = this.XHeight,
                Angle = angle,
                Name = name,
                ViewModel = this,
                DownFunc = new Func<object, bool>(Circle_DownFuncc),
                MoveAction = new Action<object, bool>(Circle_MoveAction),
                UpAction = new Action<object>(Circle_UpAction)

            };
        } 

        #endregion circle

        #region annulus

        /// <summary>
        /// Creates the side lines and rings on the first call and repositions them afterwards. Both
        /// point lists must be non-empty and equally long, because the same indexes read both.
        /// </summary>
        private void UpdateAnnulus()
        {
            int count = _circlePoints.Count;
            // The side lines stand a quarter turn either side of the nearest point. Rounding to
            // two decimals before truncating keeps a product such as 19.9999999 from dropping to
            // 19. With 40 points and ratio 0.25, index is 20 and index2 is 40, which wraps to 0;
            // since the ratio is below 1, one subtraction is enough.
            int index = (int) Math.Round(_circlePoints.Count * (this._proximalRatio + 0.25), 2);
            index = (index >= count) ? index - count : index;
            int index2 = (int) Math.Round(_circlePoints.Count * (this._proximalRatio + 0.75), 2);
            index2 = (index2 >= count) ? index2 - count : index2;

            Point3D point = new Point3D(_circlePoints[index].X, _circlePoints[index].Y, _circlePoints[index].Z);
            Point3D point2 = new Point3D(_circlePoints[index2].X, _circlePoints[index2].Y, _circlePoints[index2].Z);
            Point3D point3 = new Point3D(_upCirclePoints[index].X, _upCirclePoints[index].Y, _upCirclePoints[index].Z);
            Point3D point4 = new Point3D(_upCirclePoints[index2].X, _upCirclePoints[index2].Y, _upCirclePoints[index2].Z);

            // Annulus is empty only before the first call, so this branch runs once, from the
            // constructor's UpdatePeaks.
            if (Annulus.Count == 0)
            {
                this.LineAnnulus.Add(GetLine3D(point, point3, LineRadius, GeometryBursh.LineDefault, ""));
                this.LineAnnulus.Add(GetLine3D(point2, point4, LineRadius, GeometryBursh.LineDefault, ""));

                var downAnnulus = GetAnnulus(DownAnnulusName, _annulusDottedStatus, _circlePoints);
                var upAnnulus = GetAnnulus(UpAnnulusName, _upAnnulusDottedStatus, _upCirclePoints);

                Annulus.Add(downAnnulus);
                Annulus.Add(upAnnulus);

                DottedAnnulus.Add(GetDottedAnnulus("downDotted", _annulusDottedStatus, _circlePoints));
                DottedAnnulus.Add(GetDottedAnnulus("upDotted", _upAnnulusDottedStatus, _upCirclePoints));
            }
            else
            {
                // The side lines stay visible only while the body's Duration times 10 truncates to
                // 0: 0.05 gives 0.5, which truncates to 0, and they show; 0.1 gives 1, and they
                // collapse. The count guard covers calls made before UpdateAnimations has created
                // the animations.
                bool visibility = true;
                if (CacheAnimations.Count > 0)
                {
                    var cylinderDynamicVisual = CacheAnimations[0] as CylinderDynamicVisual3D;
                    visibility = visibility && (int) (cylinderDynamicVisual.Duration * 10) == 0;
                }
                (LineAnnulus[0] as LineVisual3D).Visibility = visibility ? Visibility.Visible : Visibility.Collapsed;
                (LineAnnulus[1] as LineVisual3D).Visibility = visibility ? Visibility.Visible : Visibility.Collapsed;
                UpdateLine3D(LineAnnulus[0], point, point3, LineRadius);
                UpdateLine3D(LineAnnulus[1], point2, point4, LineRadius);

                // Each clickable ring and its dotted companion receive the same line length,
                // dotted flag, points and ratio, so each pair stays in step.
                UpdateAnnulus(Annulus[0], this._lineLength, _annulusDottedStatus, _circlePoints, this._proximalRatio);
                UpdateAnnulus(Annulus[1], this._lineLength, _upAnnulusDottedStatus, _upCirclePoints, this._proximalRatio);


                UpdateAnnulus(DottedAnnulus[0], this._lineLength, _annulusDottedStatus, _circlePoints, _proximalRatio);
                UpdateAnnulus(DottedAnnulus[1], this._lineLength, _upAnnulusDottedStatus, _upCirclePoints, _proximalRatio);
            }
        }

        /// <summary>
        /// Pushes the current settings into one ring and ignores any visual that is not an
        /// AnnulusVisual3D. CirclePoints is reassigned only when UpdatePeaks has produced a new
        /// collection, since ObservableCollection compares by reference; ProximalRatio is set only
        /// when it differs.
        /// </summary>
        private void UpdateAnnulus(Visual3D visual, double lineLength, bool status, ObservableCollection<Quaternion> points, double proximalRatio)
        {
            var annulus = visual as AnnulusVisual3D;
            if (annulus != null)
            {
                annulus.LineLength = lineLength;
                annulus.DottedStatus = status;
                annulus.Radius = LineRadius;

                if (!annulus.CirclePoints.Equals(points))
                {
                    annulus.CirclePoints = points;
                }
                if (annulus.ProximalRatio != proximalRatio)
                {
                    annulus.ProximalRatio = proximalRatio;
                }
            }
        }

        /// <summary>
        /// Unlike the body and circles, the rings accept the Line fill type and refuse only None.
        /// </summary>
        private bool Annulus_DownFunc(object obj)
        {
            return this.Mode == GeometryMode.Fill && this.FillBrush != null && FillType != FillType.None;
        }

        private void Annulus_MoveAction(object obj, bool move)
        {
            // When the utility reports a change, the preview brush it returns is copied to the
            // matching dotted ring. No animation list is passed, so only the ring and its
            // companion change.
            if (Visual3DUtil.MoveAction(obj, FillBrush, move, null, out var brush))
            {
                var index = 0;
                if ((obj as BaseVisual3D).Name == UpAnnulusName)
                {
                    index = 1;
                }
                if (DottedAnnulus[index] is BaseVisual3D dottedAnnulus)
                {
                    dottedAnnulus.MainBrush = brush;
                }
            }
        }

        private void Annulus_UpAction(object obj)
        {
            // After a committed fill, the brush also becomes the dotted companion's brush and
            // default and the paired circle's line brush. The bottom ring pairs with
            // DottedAnnulus[0] and CacheAnimations[1], the top ring with DottedAnnulus[1] and
            // CacheAnimations[2].
            if (Visual3DUtil.UpAction(obj, FillBrush, LineColorChangeAction, IsExpand, IGeometry))
            {
                var index = 0;
                var index2 = 1;
                if ((obj as BaseVisual3D).Name == UpAnnulusName)
                {
                    index = 1;
                    index2 = 2;
                }
                if (DottedAnnulus[index] is BaseVisual3D dottedAnnulus)
                {
                    dottedAnnulus.MainBrush = dottedAnnulus.DefaultFill = FillBrush;
                }
                if (CacheAnimations[index2] is IDynamicVisual3D dynamicVisual3D)
                {
                    dynamicVisual3D.LineBrush = FillBrush;
                }
            }
        }

        /// <summary>
        /// Clickable ring (Type 2) that starts black and is wired to the ring handlers.
        /// </summary>
        private AnnulusVisual3D GetAnnulus(string name, bool dottedStatus, ObservableCollection<Quaternion> points)
        {
            return new AnnulusVisual3D
            {
                MainBrush = Brushes.Black,
                DefaultFill = Brushes.Black,
                LineLength = this._lineLength,
                Radius = LineRadius,
                DottedStatus = dottedStatus,
                CirclePoints = points,
                ProximalRatio = this._proximalRatio,
                Type = 2,
                Mode = true,
                Name = name,
                DownFunc = Annulus_DownFunc,
                MoveAction = Annulus_MoveAction,
                UpAction = Annulus_UpAction

            };
        }

        /// <summary>
        /// Dotted companion (Type 3) with the same geometry settings but no handlers; its brush is
        /// set from the clickable ring's handlers and from UndoRedoFill.
        /// </summary>
        private AnnulusVisual3D GetDottedAnnulus(string name, bool dottedStatus, ObservableCollection<Quaternion> points)
        {
            return new AnnulusVisual3D
            {
                MainBrush = Brushes.Black,
                DefaultFill = Brushes.Black,
                LineLength = this._lineLength,
                Radius = LineRadius,
                DottedStatus = dottedStatus,
                CirclePoints = points,
                ProximalRatio = this._proximalRatio,
                Type = 3,
                Mode = true,
                Name = name
            };
        }

        #endregion annulus

        #region other
        /// <summary>
        /// Returns every fifth bottom point, each followed by the top point at the same index; for
        /// example, 40 points give indexes 0, 5, …, 35, which is 16 points in all.
        /// </summary>
        public List<Point3D> GetEdges()
        {
            var result = new List<Point3D>();
            for (int i = 0; i < _circlePoints.Count; i += 5)
            {
                result.Add(new Point3D(this._circlePoints[i].X, this._circlePoints[i].Y, this._circlePoints[i].Z));
                result.Add(new Point3D(this._upCirclePoints[i].X, this._upCirclePoints[i].Y, this._upCirclePoints[i].Z));
            }
            return result;
        }

        /// <summary>
        /// A height or radius change rebuilds the ring points, which also repositions the rings and
        /// lines, and then refreshes the scale and animations; rotation is left unchanged.
        /// </summary>
        protected override void OnHeightChanged()
        {
            UpdatePeaks();
            UpdateScale();
            UpdateAnimations();
        }

        /// <summary>
        /// Relies on UpdateAnimations having filled CacheAnimations in body, bottom, top order; the
        /// body's Duration also decides whether UpdateAnnulus shows the side lines.
        /// </summary>
        protected override void OnDurationChanged(double duration)
        {
            (CacheAnimations[0] as CylinderDynamicVisual3D).Duration = duration;
            (CacheAnimations[1] as CircleDynamic2Visual3D).Duration = duration;
            (CacheAnimations[2] as CircleDynamic2Visual3D).Duration = duration;
        }

        /// <summary>
        /// Finds the ring point nearest the camera in two passes. The first pass measures every
        /// fifth bottom point. The second checks the two neighbours on each side of the winner,
        /// wrapping round the ring, which covers the four points skipped between samples.
        /// </summary>
        public override void UpdateGeometryVisiblity()
        {
            var viewport = IGeometry.MainViewport;
            Point3D cameraPoint = Viewport3DUtil.GetCameraPosition(viewport);
            var minLengthIndex = 0;
            double minLength = 0;
            int minIndex = minLengthIndex;
            int pointCount = this._circlePoints.Count;
            Vector3D cameraVector = cameraPoint.ToVector3D();
            while (_circlePoints.Any() && (minLengthIndex < pointCount))
            {
                double length = (cameraVector - new Vector3D(this._circlePoints[minLengthIndex].X, this._circlePoints[minLengthIndex].Y, this._circlePoints[minLengthIndex].Z)).Length;
                // A minLength of 0 marks that no point has been measured yet, so the first sample
                // is always taken.
                if ((length < minLength) || (minLength == 0))
                {
                    minLength = length;
                    minIndex = minLengthIndex;
                }
                minLengthIndex += 5;
            }
            for (int i = 0; i < 5; i++)
            {
                minLengthIndex = (minIndex + i) - 2;
                // Wraps the index into range; with 40 points and minIndex 0 the checked indexes
                // are 38, 39, 0, 1 and 2. A neighbour replaces the winner only if it is strictly
                // nearer.
                minLengthIndex = (minLengthIndex < 0) ? (pointCount + minLengthIndex) : ((minLengthIndex > (pointCount - 1)) ? (minLengthIndex - pointCount) : minLengthIndex);
                double nearLength = (cameraVector - new Vector3D(this._circlePoints[minLengthIndex].X, this._circlePoints[minLengthIndex].Y, this._circlePoints[minLengthIndex].Z)).Length;
                if (nearLength < minLength)
                {
                    minLength = nearLength;
                    minIndex = minLengthIndex;
                }
            }
            // For example, index 38 of 40 gives 0.95, which UpdateAnnulus and
            // UpdateAnnulusDottedStatus turn back into indexes.
            this._proximalRatio = (minIndex * 1.0) / pointCount;

            // The flags must be refreshed before UpdateAnnulus copies them into the ring visuals.
            UpdateAnnulusDottedStatus(cameraVector, viewport);
            this.UpdateAnnulus();
        }

        protected override void UpdateMode()
        {
            base.UpdateMode();

            // Only outside Fill and None modes are the lines, rings and animations made visible
            // here; in every mode the animations show their inner side and the rings act as
            // hotspots only in Fill mode.
            if (GeometryMode.Fill != Mode && GeometryMode.None != Mode)
            {
                Visual3DUtil.UpdateVisible(LineAnnulus, Visibility.Visible);
                Visual3DUtil.UpdateVisible(Annulus, Visibility.Visible);
                Visual3DUtil.UpdateVisible(CacheAnimations, Visibility.Visible);
            }

            foreach (var animation in this.Animations)
            {
                (animation as IDynamicVisual3D).ShowInner = this.Mode == GeometryMode.Fill;
            }
            foreach (var annulu in Annulus)
            {
                if (annulu is AnnulusVisual3D hotspot)
                {
                    hotspot.Hotspot = GeometryMode.Fill == Mode;
                }
            }
        }

        /// <summary>
        /// Repositions the rings and lines from the existing points, then refreshes the animations
        /// and scale; the points themselves are rebuilt only by UpdatePeaks.
        /// </summary>
        protected override void UpdateGeometry()
        {
            UpdateAnnulus();
            UpdateAnimations();
            UpdateScale();
        }
        /// <summary>
        /// Only the first cached animation whose name matches is recoloured.
        /// </summary>
        protected override void UndoRedoFill(Brush brush, string name)
        {
            for (int i = 0; i < CacheAnimations.Count; i++)
            {
                var item = CacheAnimations[i] as BaseVisual3D;
                if (item.Name.Equals(name))
                {
                    item.MainBrush = brush;
                    item.DefaultFill = brush;
                    Animations.Remove(item);
                    // The item is moved within Animations: a transparent brush puts it at the end
                    // and any other brush at the front, so opaque items come ahead of transparent
                    // ones.
                    if (BrushUtil.IsTransparent(brush))
                    {
                        Animations.Add(item);
                    }
                    else
                    {
                        Animations.Insert(0, item);
                    }
                    break;
                }
            }
            // A ring name also recolours the paired circle animation and dotted ring, the same
            // pairing that Annulus_UpAction uses.
            var an1 = Annulus[0] as BaseVisual3D;
            if (an1.Name.Equals(name))
            {
                an1.MainBrush = brush;
                an1.DefaultFill = brush;

                (CacheAnimations[1] as IDynamicVisual3D).LineBrush = brush;

                var dottedAn1 = DottedAnnulus[0] as BaseVisual3D;
                dottedAn1.MainBrush = dottedAn1.DefaultFill = brush;
            }
            var an2 = Annulus[1] as BaseVisual3D;
            if (an2.Name.Equals(name))
            {
                an2.MainBrush = brush;
                an2.DefaultFill = brush;

                (CacheAnimations[2] as IDynamicVisual3D).LineBrush = brush;

                var dottedAn2 = DottedAnnulus[1] as BaseVisual3D;
                dottedAn2.MainBrush = dottedAn2.DefaultFill = brush;
            }
        }
        #endregion other

        /// <summary>
        /// Regenerates both point rings from XHeight as the radius, YHeight as half the height and
        /// _lineLength as the spacing, then repositions the rings and lines.
        /// </summary>
        private void UpdatePeaks()
        {
            // For example, radius 2 and line length 0.5 give (int)25.13 = 25 points, spaced 2π/25
            // ≈ 0.251 radians apart. A circumference shorter than _lineLength gives 0 points.
            int circleCount = (int)(2 * Math.PI * XHeight / this._lineLength);
            double piecewiseAngle = 2 * Math.PI / circleCount;

            this._circlePoints = new ObservableCollection<Quaternion>();
            this._upCirclePoints = new ObservableCollection<Quaternion>();

            for (int i = 0; i < circleCount; i++)
            {
                var X = XHeight * Math.Cos(i * piecewiseAngle);
                var Z = XHeight * Math.Sin(i * piecewiseAngle);
                // Points start on +X and advance toward +Z; W stores the point's angle plus a
                // quarter turn.
                var rotation = Math.PI / 2 * 1 + (i * piecewiseAngle);

                // Bottom and top points share X, Z and W and differ only in Y, which keeps the two
                // lists index-aligned.
                _circlePoints.Add(new Quaternion(X, -YHeight, Z, rotation));
                _upCirclePoints.Add(new Quaternion(X, YHeight, Z, rotation));
            }
            UpdateAnnulus();
        }

        /// <summary>
        /// Sets each ring's dotted flag from the screen projection of the points at the near,
        /// quarter-turn side, far and three-quarter-turn side positions. Those positions are the
        /// ratio plus 0, 0.25, 0.5 and 0.75, wrapped as in UpdateAnnulus.
        /// </summary>
        private void UpdateAnnulusDottedStatus(Vector3D position, Viewport3D viewport)
        {
            int count = _circlePoints.Count;
            int nearIndex = (int) Math.Round(_circlePoints.Count * _proximalRatio, 2);
            int sideIndex1 = (int) Math.Round(_circlePoints.Count * (_proximalRatio + 0.25), 2);
            sideIndex1 = (sideIndex1 >= count) ? sideIndex1 - count : sideIndex1;
            int farIndex = (int) Math.Round(_circlePoints.Count * (_proximalRatio + 0.5), 2);
            farIndex = (farIndex >= count) ? farIndex - count : farIndex;
            int sideIndex2 = (int) Math.Round(_circlePoints.Count * (_proximalRatio + 0.75), 2);
            sideIndex2 = (sideIndex2 >= count) ? sideIndex2 - count : sideIndex2;

            Point3D nearPoint = new Point3D(_circlePoints[nearIndex].X, _circlePoints[nearIndex].Y, _circlePoints[nearIndex].Z);
            Point3D sidePoint1 = new Point3D(_circlePoints[sideIndex1].X, _circlePoints[sideIndex1].Y, _circlePoints[sideIndex1].Z);
            Point3D sidePoint2 = new Point3D(_circlePoints[sideIndex2].X, _circlePoints[sideIndex2].Y, _circlePoints[sideIndex2].Z);
            Point3D farPoint = new Point3D(_circlePoints[farIndex].X, _circlePoints[farIndex].Y, _circlePoints[farIndex].Z);

            Point3D upNearPoint = new Point3D(_upCirclePoints[nearIndex].X, _upCirclePoints[nearIndex].Y, _upCirclePoints[nearIndex].Z);
            Point3D upSidePoint1 = new Point3D(_upCirclePoints[sideIndex1].X, _upCirclePoints[sideIndex1].Y, _upCirclePoints[sideIndex1].Z);
            Point3D upSidePoint2 = new Point3D(_upCirclePoints[sideIndex2].X, _upCirclePoints[sideIndex2].Y, _upCirclePoints[sideIndex2].Z);
            Point3D upFarPoint = new Point3D(_upCirclePoints[farIndex].X, _upCirclePoints[farIndex].Y, _upCirclePoints[farIndex].Z);

            Point nearScreenPoint = Viewport3DHelper.Point3DtoPoint2D(viewport, nearPoint);
            Point farScreenPoint = Viewport3DHelper.Point3DtoPoint2D(viewport, farPoint);
            Point sideScreenPoint1 = Viewport3DHelper.Point3DtoPoint2D(viewport, sidePoint1);
            Point sideScreenPoint2 = Viewport3DHelper.Point3DtoPoint2D(viewport, sidePoint2);

            Point upNearScreenPoint = Viewport3DHelper.Point3DtoPoint2D(viewport, upNearPoint);
            Point upFarScreenPoint = Viewport3DHelper.Point3DtoPoint2D(viewport, upFarPoint);
            Point upSideScreenPoint1 = Viewport3DHelper.Point3DtoPoint2D(viewport, upSidePoint1);
            Point upSideScreenPoint2 = Viewport3DHelper.Point3DtoPoint2D(viewport, upSidePoint2);

            // Together the two triangles cover the screen quadrilateral bounded by the bottom and
            // top side points, split along the diagonal from bottom side 1 to top side 2.
            Triangle Down1 = new Triangle(sideScreenPoint1, sideScreenPoint2, upSideScreenPoint2);
            Triangle Down2 = new Triangle(sideScreenPoint1, upSideScreenPoint1, upSideScreenPoint2);

            // Each ring is dotted when its far point projects inside that quadrilateral.
            this._annulusDottedStatus = Down1.IsPointInside(farScreenPoint) || Down2.IsPointInside(farScreenPoint);
            this._upAnnulusDottedStatus = Down1.IsPointInside(upFarScreenPoint) || Down2.IsPointInside(upFarScreenPoint);

            // The bottom ring is also dotted when its far point lies strictly inside the bounding
            // box of the bottom near, top near and top far screen points.
            var minX = Math.Min(Math.Min(nearScreenPoint.X, upNearScreenPoint.X), upFarScreenPoint.X);
            var maxX = Math.Max(Math.Max(nearScreenPoint.X, upNearScreenPoint.X), upFarScreenPoint.X);
            var minY = Math.Min(Math.Min(nearScreenPoint.Y, upNearScreenPoint.Y), upFarScreenPoint.Y);
            var maxY = Math.Max(Math.Max(nearScreenPoint.Y, upNearScreenPoint.Y), upFarScreenPoint.Y);
            this._annulusDottedStatus = this._annulusDottedStatus || (farScreenPoint.X > minX && farScreenPoint.X < maxX && farScreenPoint.Y > minY && farScreenPoint.Y < maxY);

            // Mirrored test for the top ring: its far point is checked against the box of both
            // near points and the bottom far point.
            minX = Math.Min(Math.Min(nearScreenPoint.X, upNearScreenPoint.X), farScreenPoint.X);
            maxX = Math.Max(Math.Max(nearScreenPoint.X, upNearScreenPoint.X), farScreenPoint.X);
            minY = Math.Min(Math.Min(nearScreenPoint.Y, upNearScreenPoint.Y), farScreenPoint.Y);
            maxY = Math.Max(Math.Max(nearScreenPoint.Y, upNearScreenPoint.Y), farScreenPoint.Y);
            this._upAnnulusDottedStatus = this._upAnnulusDottedStatus || (upFarScreenPoint.X > minX && upFarScreenPoint.X < maxX && upFarScreenPoint.Y > minY && upFarScreenPoint.Y < maxY);
        }
    }
}
