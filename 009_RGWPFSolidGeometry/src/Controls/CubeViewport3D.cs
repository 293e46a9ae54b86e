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
    /// 立方体的3D显示控件
    /// </summary>
    public class CubeViewport3D : BaseViewport3D
    {
        private readonly ItemsVisual3D lines = new ItemsVisual3D();
        private readonly ItemsVisual3D animations = new ItemsVisual3D();

        private readonly CubeViewModel cubeViewModel;

        public CubeViewport3D() : base(new CubeViewModel())
        {
            cubeViewModel = ViewModel as CubeViewModel;
            // 四种展开图
            UnfoldList = 4;
            Title = "立方体";
            defaultAppend = 10;
            expandAppend = 20;
        }

        protected override void AddContent()
        {
            // 棱在前、面在后加入，透明的面最后绘制
            lines.SetBinding(ItemsVisual3D.ItemsSourceProperty, new Binding("Lines"));
            animations.SetBinding(ItemsVisual3D.ItemsSourceProperty, new Binding("Animations"));
            viewport.Items.Add(lines);
            viewport.Items.Add(animations);
        }

        protected override void CalculateRange(double[] range)
        {
            Viewport3DUtil.UpdateRangeWithPoints(MainViewport, range, cubeViewModel.GetEdges());
        }

        protected override Rect3D GetRect3D()
        {
            return animations.Children.FindBounds();
        }

        protected override void CalculateRect3D(ref Rect3D rect, double[] range)
        {
            Viewport3DUtil.UpdateRectSize(Visual3DHelper.GetViewport(animations), range, rect);
        }

        /// <summary>
        /// 展开时隐藏棱、显示各面的边框；收起时相反
        /// </summary>
        protected override void GetReadyFor_VisibleObject(bool isExpand = true)
        {
            cubeViewModel.Lines.UpdateVisible(isExpand ? Visibility.Collapsed : Visibility.Visible);
            foreach (IDynamicVisual3D visual in cubeViewModel.CacheAnimations)
            {
                visual.ShowBorder = isExpand;
            }
        }

        /// <summary>
        /// 按选中的展开图翻开
        /// </summary>
        protected override void RotaiondTemp(double frame, int animation)
        {
            cubeViewModel.UnfoldType = animation;
        }

        protected override void OnModeSetToFill()
        {
            cubeViewModel.UpdateGeometryVisiblity();
            foreach (IDynamicVisual3D visual in cubeViewModel.CacheAnimations)
            {
                visual.ShowBorder = false;
            }
        }

        protected override void OnModeSetToUnfold()
        {
            cubeViewModel.Lines.UpdateVisible(Visibility.Collapsed);
        }

        protected override void SetDefaultBrush_Line(Brush brush, Brush halfBrush, Brush limitBrush = null)
        {
            // 没有限制色时改所有不透明的棱；有限制色时只改颜色与限制色相同的
            foreach (BaseVisual3D line in cubeViewModel.Lines)
            {
                if (limitBrush == null ? line.MainBrush.IsNotTransparent() : line.MainBrush.ToString() == limitBrush.ToString())
                {
                    line.MainBrush = line.DefaultFill = brush;
                }
            }
            foreach (IDynamicVisual3D face in cubeViewModel.CacheAnimations)
            {
                if (limitBrush == null ? face.LineBrush.IsNotTransparent() : face.LineBrush.ToString() == limitBrush.ToString())
                {
                    face.LineBrush = brush;
                }
            }
        }

        protected override void ResetGeometryColor()
        {
            foreach (BaseVisual3D line in cubeViewModel.Lines)
            {
                line.MainBrush = line.DefaultFill = Brushes.Black;
            }
            foreach (IDynamicVisual3D face in cubeViewModel.CacheAnimations)
            {
                face.MainBrush = face.DefaultFill = BrushUtil.DefaultBrush;
                face.LineBrush = Brushes.Black;
            }
        }

        protected override ISaveInfo DeserializeJson(string json)
        {
            return JsonConvert.DeserializeObject<CubeSaveInfo>(json);
        }

        /// <summary>
        /// isAll为null时恢复棱和面，true只恢复棱，false只恢复面
        /// </summary>
        public override void InitGeometryColor(ISaveInfo info, bool? isAll = null)
        {
            if (info is CubeSaveInfo cubeInfo)
            {
                if (isAll == null || isAll == true)
                {
                    foreach (KeyValuePair<int, Brush> item in cubeInfo.Lines)
                    {
                        BaseVisual3D line = cubeViewModel.Lines[item.Key] as BaseVisual3D;
                        line.MainBrush = line.DefaultFill = item.Value;
                    }
                }
                if (isAll == null || isAll == false)
                {
                    foreach (KeyValuePair<int, Brush> item in cubeInfo.Pages)
                    {
                        BaseVisual3D face = cubeViewModel.CacheAnimations[item.Key] as BaseVisual3D;
                        face.MainBrush = face.DefaultFill = item.Value;
                        face.AdjustVisualLocation(item.Value, cubeViewModel.Animations);
                    }
                }
            }
        }

        protected override ISaveInfo CreateInfo()
        {
            return new CubeSaveInfo();
        }

        /// <summary>
        /// 颜色按各自列表中的位置保存
        /// </summary>
        protected override void AppendInfo(ISaveInfo info)
        {
            if (info is CubeSaveInfo cubeInfo)
            {
                for (int i = 0; i < cubeViewModel.Lines.Count; i++)
                {
                    cubeInfo.Lines[i] = (cubeViewModel.Lines[i] as BaseVisual3D).MainBrush;
                }
                for (int i = 0; i < cubeViewModel.CacheAnimations.Count; i++)
                {
                    cubeInfo.Pages[i] = (cubeViewModel.CacheAnimations[i] as BaseVisual3D).MainBrush;
                }
            }
        }

        public override ISaveInfo GetViewPortUnfold()
        {
            ISaveInfo info = base.GetViewPortUnfold();
            info.Type = GeometryType.Cube;
            return info;
        }
    }
}
