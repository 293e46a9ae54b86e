/*
 * Shows a cone in a 3D viewport on top of BaseViewport3D, with four ItemsVisual3D groups bound to
 * the ConeViewModel's ring, line-ring, dotted-ring and animation collections. The base class
 * drives the work through the overrides here: range and bounds come from the model edges and the
 * animation group, and mode switches hide the ring visuals and toggle borders on the cached
 * animations. Colours go out through AppendInfo as brushes keyed by list position. They come back
 * through DeserializeJson and InitGeometryColor, so both sides depend on the view model lists
 * keeping the same order.
 */
using HelixToolkit.Wpf;
using Newtonsoft.Json;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// 锥体的3D显示控件
    /// </summary>
    public class ConeViewport3D : BaseViewport3D
    {
        #region Fields

        /// <summary>
        /// Typed reference to the same view model handed to the base constructor, kept so cone-only
        /// collections can be reached without casting each time.
        /// </summary>
        readonly ConeViewModel coneViewModel;
        readonly ItemsVisual3D dottedAnnulus = new ItemsVisual3D();
        readonly ItemsVisual3D lineAnnulus = new ItemsVisual3D();
        readonly ItemsVisual3D animations = new ItemsVisual3D();
        readonly ItemsVisual3D annulus = new ItemsVisual3D();

        #endregion

        #region Constructor

        /// <summary>
        /// 圆锥体控件
        /// </summary>
        public ConeViewport3D() : base(new ConeViewModel())
        {
            // The "as" cast gives back the same object passed to base, so this field and ViewModel
            // always refer to one instance.
            coneViewModel = ViewModel as ConeViewModel;
            UnfoldList = 2;
            Title = "圆锥体";

            defaultAppend = 5;
            expandAppend = 13;
            expandFinalAppend = 5;
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// 添加Viewport3D内容
        /// </summary>
        protected override void AddContent()
        {
            // Each group takes its children from the named collection on the data context, so
            // visuals added to those collections appear without further code here.
            dottedAnnulus.SetBinding(ItemsVisual3D.ItemsSourceProperty, new Binding("DottedAnnulus"));
            lineAnnulus.SetBinding(ItemsVisual3D.ItemsSourceProperty, new Binding("LineAnnulus"));
            animations.SetBinding(ItemsVisual3D.ItemsSourceProperty, new Binding("Animations"));
            annulus.SetBinding(ItemsVisual3D.ItemsSourceProperty, new Binding("Annulus"));

            // Visuals are added to the viewport in this order: dotted rings, line rings,
            // animations, solid rings.
            viewport.Items.Add(dottedAnnulus);
            viewport.Items.Add(lineAnnulus);
            viewport.Items.Add(animations);
            viewport.Items.Add(annulus);
        }

        /// <summary>
        /// 计算各坐标轴上的最大值与最小值
        /// </summary>
        /// <param name="range"></param>
        protected override void CalculateRange(double[] range)
        {
            // The axis range is widened to take in the model's edge points rather than the
            // rendered meshes.
            Viewport3DUtil.UpdateRangeWithPoints(MainViewport, range, coneViewModel.GetEdges());
        }

        /// <summary>
        /// 获取图形的矩阵信息
        /// </summary>
        /// <returns></returns>
        protected override Rect3D GetRect3D()
        {
            // Only the animation group's children count towards the bounds, so ring visuals do not
            // change the computed box.
            return animations.Children.FindBounds();
        }

        /// <summary>
        /// 根据坐标轴上的最大最小值计算矩阵信息
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="range"></param>
        protected override void CalculateRect3D(ref Rect3D rect, double[] range)
        {
            // The viewport is found from the animation group, so this depends on AddContent having
            // already put that group into the viewport.
            Viewport3DUtil.UpdateRectSize(Visual3DHelper.GetViewport(animations), range, rect);
        }

        /// <summary>
        /// 根据展示区域的大小，更新相机拉伸的距离
        /// </summary>
        protected override void GetReadyFor_VisibleObject(bool isExpand = true)
        {
            // Expanding collapses every visual in all three ring collections. Collapsing the view
            // again makes only the first solid ring and first dotted ring visible, and the line
            // rings stay hidden.
            if(isExpand)
            {
                coneViewModel.Annulus.UpdateVisible(Visibility.Collapsed);
                coneViewModel.LineAnnulus.UpdateVisible(Visibility.Collapsed);
                coneViewModel.DottedAnnulus.UpdateVisible(Visibility.Collapsed);
            }
            else
            {
                (coneViewModel.Annulus[0] as BaseVisual3D).Visibility = Visibility.Visible;
                (coneViewModel.DottedAnnulus[0] as BaseVisual3D).Visibility = Visibility.Visible;
            }

            // Borders on the cached animations follow isExpand; null entries are skipped.
            foreach(IDynamicVisual3D visual in coneViewModel.CacheAnimations)
            {
                if(visual != null)
                {
                    visual.ShowBorder = isExpand;
                }
            }
        }

        /// <summary>
        /// Computes the camera's final up and look directions by tilting them about the X axis.
        /// </summary>
        protected override void GetReadyFor_AdjustCamera()
        {
            base.GetReadyFor_AdjustCamera();
            // Gives the tilt in degrees, which WPF's Quaternion(axis, angle) expects. For example
            // XHeight 3 and YHeight 3 give atan(1) = 45 degrees. If YHeight is 0 and XHeight is
            // positive, the double division yields infinity and the angle becomes 90.
            var angle = Math.Atan(ViewModel.XHeight / ViewModel.YHeight) / Math.PI * 180;
            var quaternion = new Quaternion(new Vector3D(1, 0, 0), angle);
            var matrix = new Matrix3D();
            matrix.Rotate(quaternion);

            // The default up (0,1,0) and look (0,0,-10) are rotated by the same matrix, so they
            // stay perpendicular after the tilt.
            endUpDirection = matrix.Transform(new Vector3D(0, 1, 0));
            endLookDirection = matrix.Transform(new Vector3D(0, 0, -10)); 
        }

        /// <summary>
        /// 当展开模式切换时，更新相关字段
        /// </summary>
        protected override void OnModeSetToFill()
        {
            // The view model decides which geometry is visible again in fill mode. After that,
            // every cached animation's border is switched off.
            coneViewModel.UpdateGeometryVisiblity();

            // Unlike the null check in GetReadyFor_VisibleObject, this loop casts each entry
            // straight to IDynamicVisual3D.
            foreach(Visual3D visual in coneViewModel.CacheAnimations)
            {
                (visual as IDynamicVisual3D).ShowBorder = false;
            }
        }

        /// <summary>
        /// 当模式设置为Unfold时的动作
        /// </summary>
        protected override void OnModeSetToUnfold()
        {
            // Unfold mode hides every visual in all three ring collections; visibility comes back
            // only through other mode handlers.
            coneViewModel.Annulus.UpdateVisible(Visibility.Collapsed);
            coneViewModel.LineAnnulus.UpdateVisible(Visibility.Collapsed);
            coneViewModel.DottedAnnulus.UpdateVisible(Visibility.Collapsed);
        }

        /// <summary>
        /// 设置默认模块为线型
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="halfBrush"></param>
        /// <param name="limitBrush"></param>
        protected override void SetDefaultBrush_Line(Brush brush, Brush halfBrush, Brush limitBrush = null)
        {
            // Without limitBrush, every visual whose brush is not transparent is recoloured. With
            // limitBrush, only visuals whose brush string matches it are recoloured.
            if(limitBrush == null)
            {
                foreach(BaseVisual3D visual in coneViewModel.LineAnnulus)
                {
                    if(visual != null && visual.MainBrush.IsNotTransparent())
                    {
                        visual.MainBrush = visual.DefaultFill = brush;
                    }
                }

                foreach(BaseVisual3D visual in coneViewModel.Annulus)
                {
                    if(visual != null && visual.MainBrush.IsNotTransparent())
                    {
                        visual.MainBrush = visual.DefaultFill = brush;
                    }
                }

                // Dotted rings take halfBrush instead of brush, and this loop and the animation
                // loop below have no null check.
                foreach(BaseVisual3D visual in coneViewModel.DottedAnnulus)
                {
                    if(!BrushUtil.IsTransparent(visual.MainBrush))
                    {
                        visual.MainBrush = visual.DefaultFill = halfBrush;
                    }
                }

                // On animations only the line brush changes here; the fill stays as it is.
                foreach(IDynamicVisual3D visual in coneViewModel.CacheAnimations)
                {
                    if(!BrushUtil.IsTransparent(visual.LineBrush))
                    {
                        visual.LineBrush = brush;
                    }
                }
            }
            else
            {
                foreach(BaseVisual3D visual in coneViewModel.LineAnnulus)
                {
                    if(visual != null && visual.MainBrush.ToString() == limitBrush.ToString())
                    {
                        visual.MainBrush = visual.DefaultFill = brush;
                    }
                }

                foreach(BaseVisual3D visual in coneViewModel.Annulus)
                {
                    if(visual != null && visual.MainBrush.ToString() == limitBrush.ToString())
                    {
                        visual.MainBrush = visual.DefaultFill = brush;
                    }
                }

                foreach(BaseVisual3D visual in coneViewModel.DottedAnnulus)
                {
                    // Dotted rings are not compared with limitBrush itself but with one of two
                    // fixed strings, picked by whether limitBrush's string equals the first
                    // literal.
                    string limitRange = limitBrush.ToString() == "#FF000000"
                        ? "#80000000" : "#80FFFFFF";
                    if(visual.MainBrush.ToString() == limitRange)
                    {
                        visual.MainBrush = visual.DefaultFill = halfBrush;
                    }
                }

                foreach(IDynamicVisual3D visual in coneViewModel.CacheAnimations)
                {
                    if(visual.LineBrush.ToString() == limitBrush.ToString())
                    {
                        visual.LineBrush = brush;
                    }
                }
            }
        }

        /// <summary>
        /// 重置几何图形颜色及线框
        /// </summary>
        protected override void ResetGeometryColor()
        {
            // Solid rings are reset to black, but of the dotted rings only the first is touched,
            // and the line rings keep their brushes.
            foreach(Visual3D visual in coneViewModel.Annulus)
            {
                (visual as BaseVisual3D).MainBrush = Brushes.Black;
                (visual as BaseVisual3D).DefaultFill = Brushes.Black;
            }

            var dotted = coneViewModel.DottedAnnulus[0] as BaseVisual3D;
            dotted.MainBrush = dotted.DefaultFill = Brushes.Black;

            // Animations get the default fill and black edges, matching the black rings above.
            foreach(Visual3D visual in coneViewModel.CacheAnimations)
            {
                (visual as BaseVisual3D).MainBrush = BrushUtil.DefaultBrush;
                (visual as BaseVisual3D).DefaultFill = BrushUtil.DefaultBrush;
                (visual as IDynamicVisual3D).LineBrush = Brushes.Black;
            }
        }

        /// <summary>
        /// 反序列化为保存信息
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        protected override ISaveInfo DeserializeJson(string json)
        {
            // The concrete ConeSaveInfo type is needed so the ring and animation brush maps are
            // filled; InitGeometryColor then checks for that type.
            return JsonConvert.DeserializeObject<ConeSaveInfo>(json);
        }

        /// <summary>
        /// 颜色初始化线框
        /// </summary>
        /// <param name="info"></param>
        /// <param name="isAll"></param>
        public override void InitGeometryColor(ISaveInfo info, bool? isAll = null)
        {
            if(info is ConeSaveInfo conInfo)
            {
                Brush anfielBrush = null;

                // isAll null restores both rings and animations, true restores rings only, and
                // false restores animations only.
                if(isAll == null || isAll == true)
                {
                    foreach(var item in conInfo.Annulus)
                    {
                        // Keys are list positions written by AppendInfo, so a key outside the
                        // current Annulus list makes the indexer fail.
                        BaseVisual3D visual = coneViewModel.Annulus[item.Key] as BaseVisual3D;
                        visual.MainBrush = visual.DefaultFill = item.Value;

                        // Only the visual named "Annulus" passes its brush on to the first dotted
                        // ring and, later, to the animations' line brush.
                        if(visual.Name.Equals("Annulus"))
                        {
                            anfielBrush = item.Value;

                            var dotted = coneViewModel.DottedAnnulus[0] as BaseVisual3D;
                            dotted.MainBrush = dotted.DefaultFill = item.Value;
                        }

                        // Every line ring gets each ring brush in turn, so it ends up with the
                        // brush of the last entry enumerated.
                        foreach(BaseVisual3D vi in coneViewModel.LineAnnulus)
                        {
                            vi.MainBrush = vi.DefaultFill = item.Value;
                        }
                    }
                }

                // When isAll is false, anfielBrush stays null, so line brushes on the animations
                // are left unchanged.
                if(isAll == null || isAll == false)
                {
                    foreach(var item in conInfo.Animations)
                    {
                        IDynamicVisual3D visual = coneViewModel.CacheAnimations[item.Key] as IDynamicVisual3D;
                        visual.MainBrush = visual.DefaultFill = item.Value;

                        if(anfielBrush != null)
                        {
                            visual.LineBrush = anfielBrush;
                        }

                        // Each animation is repositioned against the bound Animations collection
                        // after its brush is applied.
                        visual.AdjustVisualLocation(item.Value, coneViewModel.Animations);
                    }
                }
            }
        }

        /// <summary>
        /// 创建时保存的基本信息
        /// </summary>
        /// <returns></returns>
        protected override ISaveInfo CreateInfo()
        {
            return new ConeSaveInfo();
        }

        /// <summary>
        /// 在此将基本信息中添加属性
        /// </summary>
        protected override void AppendInfo(ISaveInfo info)
        {
            // Saves each ring and animation brush under its index in the view model list, the same
            // index InitGeometryColor reads back. Because IndexOf returns the first match, a
            // visual listed twice is stored only under its first position.
            if(info is ConeSaveInfo cInfo)
            {
                foreach(Visual3D visual in coneViewModel.Annulus)
                {
                    cInfo.Annulus[coneViewModel.Annulus.IndexOf(visual)] = (visual as BaseVisual3D).MainBrush;
                }

                foreach(Visual3D visual in coneViewModel.CacheAnimations)
                {
                    cInfo.Animations[coneViewModel.CacheAnimations.IndexOf(visual)] = (visual as BaseVisual3D).MainBrush;
                }
            }
        }
        /// <summary>
        /// 获取展开信息
        /// </summary>
        /// <returns></returns>
        public override ISaveInfo GetViewPortUnfold()
        {
            // The base unfold info is tagged as a cone, so the reader of the saved data can tell
            // which geometry it belongs to.
            var info = base.GetViewPortUnfold();
            info.Type = GeometryType.Cone;
            return info;
        }
        #endregion
    }
}
