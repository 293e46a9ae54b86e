/*
 * Shows a cylinder through four ItemsVisual3D groups, each bound to a collection of a
 * CylinderViewModel that the constructor creates and passes to the base viewport. The base-class
 * overrides handle expanding and restoring, fill versus unfold mode, the bounds used for the view
 * range, and recoloring of rings and lines. Colors persist through CylinderSaveInfo. AppendInfo
 * stores each ring's and each cached animation's MainBrush under its list index. InitGeometryColor
 * reads those indices back into the same lists and ties ring colors to the line colors of the
 * animations with the matching names.
 */
using HelixToolkit.Wpf;
using Newtonsoft.Json;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// 圆柱体视图类
    /// </summary>
    public class CylinderViewport3D : BaseViewport3D
    {
        /// <summary>
        /// Each group renders whatever its bound view-model collection holds, and it is filled only
        /// after AddContent sets the bindings.
        /// </summary>
        private readonly ItemsVisual3D annulus = new ItemsVisual3D();
        private readonly ItemsVisual3D animations = new ItemsVisual3D();
        private readonly ItemsVisual3D lineAnnulus = new ItemsVisual3D();
        private readonly ItemsVisual3D dottedAnnulus = new ItemsVisual3D();

        private readonly CylinderViewModel cylinderViewModel;

        /// <summary>
        /// The new view model goes to the base first, then is read back through ViewModel and kept
        /// as a typed field so later code needs no cast.
        /// </summary>
        public CylinderViewport3D() : base(new CylinderViewModel())
        {
            cylinderViewModel = ViewModel as CylinderViewModel;

            UnfoldList = 3;
            Title = "圆柱体";
            defaultAppend = 10;
            expandAppend = 20;
        }

        protected override void AddContent()
        {
            // The bindings carry only a path, so each ItemsSource resolves against the element's
            // data context; the add order below fixes the order of the groups in viewport.Items.
            BindingOperations.SetBinding(dottedAnnulus, ItemsVisual3D.ItemsSourceProperty, new Binding("DottedAnnulus"));
            BindingOperations.SetBinding(animations, ItemsVisual3D.ItemsSourceProperty, new Binding("Animations"));
            BindingOperations.SetBinding(annulus, ItemsVisual3D.ItemsSourceProperty, new Binding("Annulus"));
            BindingOperations.SetBinding(lineAnnulus, ItemsVisual3D.ItemsSourceProperty, new Binding("LineAnnulus"));

            viewport.Items.Add(dottedAnnulus);
            viewport.Items.Add(lineAnnulus);
            viewport.Items.Add(animations);
            viewport.Items.Add(annulus);
        }

        protected override void CalculateRange(double[] range)
        {
            // The range comes from the view model's edge points, not from the rendered items.
            Viewport3DUtil.UpdateRangeWithPoints(MainViewport, range, cylinderViewModel.GetEdges());
        }

        protected override Rect3D GetRect3D()
        {
            // Only the animations group counts toward these bounds.
            return Visual3DHelper.FindBounds(animations.Children);
        }

        protected override void CalculateRect3D(ref Rect3D rect, double[] range)
        {
            // Uses the viewport that contains the animations group.
            Viewport3DUtil.UpdateRectSize(Visual3DHelper.GetViewport(animations), range, rect);
        }

        /// <summary>
        /// 设置展开可视对象属性配置
        /// </summary>
        /// <param name="isExpand">true：展开；false：恢复</param>
        protected override void GetReadyFor_VisibleObject(bool isExpand = true)
        {
            // Expanding collapses every full ring and dotted ring. Restoring makes only the first
            // two items of Annulus and DottedAnnulus visible, so both lists need at least two
            // BaseVisual3D items.
            if (isExpand)
            {
                Visual3DUtil.UpdateVisible(cylinderViewModel.TotalAnnulus, Visibility.Collapsed);       //全环
                Visual3DUtil.UpdateVisible(cylinderViewModel.DottedAnnulus, Visibility.Collapsed);      //一半虚线环
            }
            else
            {
                (cylinderViewModel.Annulus[0] as BaseVisual3D).Visibility = Visibility.Visible;     //左半圆环
                (cylinderViewModel.Annulus[1] as BaseVisual3D).Visibility = Visibility.Visible;     //右半圆环
                (cylinderViewModel.DottedAnnulus[0] as BaseVisual3D).Visibility = Visibility.Visible;  //左半虚线环
                (cylinderViewModel.DottedAnnulus[1] as BaseVisual3D).Visibility = Visibility.Visible;  //右半虚线环
            }

            // CacheAnimations can hold null slots, which are skipped; borders show only while
            // expanded.
            foreach (IDynamicVisual3D dynamicVisual in cylinderViewModel.CacheAnimations)
            {
                if (dynamicVisual != null)
                {
                    dynamicVisual.ShowBorder = isExpand;
                }
            }
        }

        protected override void OnModeSetToFill()
        {
            cylinderViewModel.UpdateGeometryVisiblity();

            // Each item in Animations must implement IDynamicVisual3D, because the cast result is
            // used without a null check.
            foreach (Visual3D v in cylinderViewModel.Animations)
            {
                (v as IDynamicVisual3D).ShowBorder = false;
            }
        }

        protected override void OnModeSetToUnfold()
        {
            // Does the same collapse as the expand step, but leaves animation borders untouched.
            Visual3DUtil.UpdateVisible(cylinderViewModel.TotalAnnulus, Visibility.Collapsed);
            Visual3DUtil.UpdateVisible(cylinderViewModel.DottedAnnulus, Visibility.Collapsed);
        }

        protected override void SetDefaultBrush_Line(Brush brush, Brush halfBrush, Brush limitBrush = null)
        {
            // With no limitBrush, every ring that is not transparent is recolored, so transparent
            // rings stay transparent. With a limitBrush, only items whose current brush prints the
            // same as limitBrush change.
            if (limitBrush == null)
            {
                foreach (BaseVisual3D t in cylinderViewModel.TotalAnnulus)//处理全环
                {
                    if (!t.MainBrush.IsTransparent())
                    {
                        t.DefaultFill = t.MainBrush = brush;
                    }
                }

                foreach (BaseVisual3D t in cylinderViewModel.DottedAnnulus)//处理虚线环
                {
                    if (!t.MainBrush.IsTransparent())
                    {
                        t.DefaultFill = t.MainBrush = halfBrush;
                    }
                }

                // Each cached animation item is cast to IDynamicVisual3D; null entries are skipped.
                foreach (Visual3D dynamicVisual in cylinderViewModel.CacheAnimations)
                {
                    //处理母线颜色
                    if (dynamicVisual != null) (dynamicVisual as IDynamicVisual3D).LineBrush = brush;
                }
            }
            else
            {
                foreach (BaseVisual3D t in cylinderViewModel.TotalAnnulus)//处理全环
                {
                    // Brushes are compared by their ToString text, so two distinct brush objects
                    // of the same color match.
                    if (t.MainBrush.ToString() == limitBrush.ToString())
                    {
                        t.DefaultFill = t.MainBrush = brush;
                    }
                }

                foreach (BaseVisual3D t in cylinderViewModel.DottedAnnulus)//处理虚线环
                {
                    // Dotted rings are matched against a half-alpha string picked by whether
                    // limitBrush prints as #FF000000, not against limitBrush itself.
                    string borderHalfBrush = limitBrush.ToString() == "#FF000000" ? "#80000000" : "#80FFFFFF";
                    if (t.MainBrush.ToString() == borderHalfBrush)
                    {
                        t.DefaultFill = t.MainBrush = halfBrush;
                    }
                }

                // The foreach casts each item to IDynamicVisual3D, and null slots are skipped
                // before LineBrush is compared.
                foreach (IDynamicVisual3D dynamicVisual in cylinderViewModel.CacheAnimations)
                {
                    //处理母线颜色
                    if (dynamicVisual != null && dynamicVisual.LineBrush.ToString() == limitBrush.ToString())
                    {
                        dynamicVisual.LineBrush = brush;
                    }
                }
            }
        }

        /// <summary>
        /// 重置几何体颜色
        /// </summary>
        protected override void ResetGeometryColor()
        {
            // Rings return to black, and animations return to BrushUtil.DefaultBrush with a black
            // line. Both MainBrush and DefaultFill are set so the default matches the current
            // color.
            foreach (Visual3D annulus in cylinderViewModel.TotalAnnulus)                //处理全环
            {
                BaseVisual3D v3d = (annulus as BaseVisual3D);
                v3d.MainBrush = Brushes.Black;
                v3d.DefaultFill = Brushes.Black;
            }
            foreach (Visual3D dottedAnnulus in cylinderViewModel.DottedAnnulus)         //处理虚线环
            {
                BaseVisual3D v3d = (dottedAnnulus as BaseVisual3D);
                v3d.MainBrush = Brushes.Black;
                v3d.DefaultFill = Brushes.Black;
            }
            foreach (Visual3D dynamicVisual in cylinderViewModel.Animations)          //处理母线颜色
            {
                BaseVisual3D v3d = (dynamicVisual as BaseVisual3D);
                v3d.MainBrush = BrushUtil.DefaultBrush;
                v3d.DefaultFill = BrushUtil.DefaultBrush;

                (dynamicVisual as IDynamicVisual3D).LineBrush = Brushes.Black;
            }
        }

        protected override ISaveInfo DeserializeJson(string json)
        {
            // The JSON must fit CylinderSaveInfo, since that is the only type it is read into.
            return JsonConvert.DeserializeObject<CylinderSaveInfo>(json);
        }

        public override void InitGeometryColor(ISaveInfo info, bool? isAll = null)
        {
            if (info is CylinderSaveInfo ci)
            {
                Brush up_downBrush = null;
                Brush down_downBrush = null;
                Brush cylinderLine = null;
                // isAll null applies both parts, true applies only ring colors, and false only
                // animation colors. With false, the three ring brushes stay null, so no animation
                // LineBrush is changed.
                if (isAll == null || isAll == true)
                {
                    foreach (KeyValuePair<int, Brush> lab in ci.Annulus)
                    {
                        // Keys are indices into TotalAnnulus as written by AppendInfo; each ring's
                        // Name must be set, because Equals is called on it.
                        BaseVisual3D t = cylinderViewModel.TotalAnnulus[lab.Key] as BaseVisual3D;
                        t.MainBrush = t.DefaultFill = lab.Value;
                        // A ring named downAnnulu also colors DottedAnnulus[0], and upAnnulu
                        // colors DottedAnnulus[1]. Any other ring's color becomes cylinderLine, so
                        // with several such rings the last one enumerated wins.
                        if (t.Name.Equals("downAnnulu"))
                        {
                            up_downBrush = lab.Value;
                            BaseVisual3D d = cylinderViewModel.DottedAnnulus[0] as BaseVisual3D;
                            d.MainBrush = d.DefaultFill = lab.Value;
                        }
                        else if (t.Name.Equals("upAnnulu"))
                        {
                            down_downBrush = lab.Value;
                            BaseVisual3D d = cylinderViewModel.DottedAnnulus[1] as BaseVisual3D;
                            d.MainBrush = d.DefaultFill = lab.Value;
                        }
                        else
                        {
                            cylinderLine = lab.Value;
                        }
                    }
                }
                if (isAll == null || isAll == false)
                {
                    foreach (KeyValuePair<int, Brush> lab in ci.Animations)
                    {
                        // The as-cast yields null for empty cache slots or for items that are not
                        // IDynamicVisual3D, and those keys are skipped.
                        IDynamicVisual3D animations = cylinderViewModel.CacheAnimations[lab.Key] as IDynamicVisual3D;
                        if (animations != null)
                        {
                            animations.MainBrush = animations.DefaultFill = lab.Value;
                            Visual3DUtil.AdjustVisualLocation(animations, lab.Value, cylinderViewModel.Animations);
                            // Line colors follow the ring pairing above: downCircleDynamic takes
                            // the downAnnulu color, upCircleDynamic the upAnnulu color, and
                            // CylinderDynamic the remaining ring color, each only if that ring was
                            // read in this call.
                            if (animations.Name.Equals("downCircleDynamic") && up_downBrush != null)
                            {
                                animations.LineBrush = up_downBrush;
                            }
                            else if (animations.Name.Equals("upCircleDynamic") && down_downBrush != null)
                            {
                                animations.LineBrush = down_downBrush;
                            }
                            else if (animations.Name.Equals("CylinderDynamic") && cylinderLine != null)
                            {
                                animations.LineBrush = cylinderLine;
                            }
                        }
                    }
                }
            }
        }

        protected override ISaveInfo CreateInfo()
        {
            return new CylinderSaveInfo();
        }

        protected override void AppendInfo(ISaveInfo info)
        {
            if (info is CylinderSaveInfo ci)
            {
                foreach (Visual3D annulu in cylinderViewModel.TotalAnnulus)
                {
                    // The key is the ring's position from IndexOf, which matches how
                    // InitGeometryColor looks rings up; the indexer overwrites any existing entry.
                    ci.Annulus[cylinderViewModel.TotalAnnulus.IndexOf(annulu)] = (annulu as BaseVisual3D).MainBrush;
                }
                foreach (Visual3D annulu in cylinderViewModel.CacheAnimations)
                {
                    // Null cache slots are skipped, so the Animations keys can have gaps but still
                    // line up with the CacheAnimations positions.
                    if (annulu != null) ci.Animations[cylinderViewModel.CacheAnimations.IndexOf(annulu)] = (annulu as BaseVisual3D).MainBrush;
                }
            }
        }

        public override ISaveInfo GetViewPortUnfold()
        {
            // The base builds the info, and only the geometry type is set here.
            ISaveInfo info = base.GetViewPortUnfold();
            info.Type = GeometryType.Cylinder;
            return info;
        }
    }
}
