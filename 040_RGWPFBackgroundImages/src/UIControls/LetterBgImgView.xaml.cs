/*
 * A tiled background view whose colours are five dependency properties, three hex colour strings
 * and two opacities. Because the class opts in to Json.NET serialization, only members marked with
 * JsonProperty are written to JSON, under those names. Each property starts from a static default
 * equal to the dark-mode palette. ChangeColor is the one place that switches palettes. It compares
 * the requested mode with the inherited isDeepColorMode flag, then overwrites all five properties
 * plus the inherited ControlBackground, and reports whether it did so.
 */
using Newtonsoft.Json;
using RG.WPF.BackgroundImages.Models;
using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.BackgroundImages.UIControls
{
    /// <summary>
    /// LetterBgImgView.xaml 的交互逻辑
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public partial class LetterBgImgView : BgViewBase
    {
        /// <summary>
        /// 字母样式路径颜色
        /// </summary>
        [JsonProperty("Path1Brush")]
        public string Path1Brush
        {
            // The wrapper only forwards to GetValue/SetValue, because WPF bindings and XAML reach
            // the value through Path1BrushProperty and skip this accessor. Any logic added here
            // would not run for them. The string cast matches the type used in the registration.
            get { return (string)GetValue(Path1BrushProperty); }
            set { SetValue(Path1BrushProperty, value); }
        }
        /// <summary>
        /// 字母样式路径透明度
        /// </summary>
        [JsonProperty("Path1Opacity")]
        public double Path1Opacity
        {
            // Registered as double with a default of 0.6. The dark palette uses 0.6 and the light
            // palette uses 1, so the values ChangeColor assigns stay within the 0 to 1 opacity
            // range.
            get { return (double)GetValue(Path1OpacityProperty); }
            set { SetValue(Path1OpacityProperty, value); }
        }
        /// <summary>
        /// 单点样式路径颜色
        /// </summary>
        [JsonProperty("Path2Brush")]
        public string Path2Brush
        {
            // Path2Brush is #00AB47 in its default and in both palettes, so switching modes leaves
            // this colour unchanged.
            get { return (string)GetValue(Path2BrushProperty); }
            set { SetValue(Path2BrushProperty, value); }
        }
        /// <summary>
        /// 单点样式边框颜色
        /// </summary>
        [JsonProperty("RectBrush")]
        public string RectBrush
        {
            get { return (string)GetValue(RectBrushProperty); }
            set { SetValue(RectBrushProperty, value); }
        }
        /// <summary>
        /// 单点样式边框透明度
        /// </summary>
        [JsonProperty("RectOpacity")]
        public double RectOpacity
        {
            // Pairs with RectBrush the same way Path1Opacity pairs with Path1Brush: 1 in light
            // mode and 0.6 in dark mode.
            get { return (double)GetValue(RectOpacityProperty); }
            set { SetValue(RectOpacityProperty, value); }
        }

        /// <summary>
        /// 字母样式路径颜色的依赖属性
        /// </summary>
        public static readonly DependencyProperty Path1BrushProperty =
            DependencyProperty.Register("Path1Brush", typeof(string), typeof(LetterBgImgView), new PropertyMetadata(GetPath1BrushValue()));
        /// <summary>
        /// 字母样式路径透明度的依赖属性
        /// </summary>
        public static readonly DependencyProperty Path1OpacityProperty =
            DependencyProperty.Register("Path1Opacity", typeof(double), typeof(LetterBgImgView), new PropertyMetadata(GetPath1OpacityValue()));
        /// <summary>
        /// 单点样式路径颜色的依赖属性
        /// </summary>
        public static readonly DependencyProperty Path2BrushProperty =
            DependencyProperty.Register("Path2Brush", typeof(string), typeof(LetterBgImgView), new PropertyMetadata(GetPath2BrushValue()));
        /// <summary>
        /// 单点样式边框颜色的依赖属性
        /// </summary>
        public static readonly DependencyProperty RectBrushProperty =
            DependencyProperty.Register("RectBrush", typeof(string), typeof(LetterBgImgView), new PropertyMetadata(GetRectBrushValue()));
        /// <summary>
        /// 单点样式边框透明度的依赖属性
        /// </summary>
        public static readonly DependencyProperty RectOpacityProperty =
            DependencyProperty.Register("RectOpacity", typeof(double), typeof(LetterBgImgView), new PropertyMetadata(GetRectOpacityValue()));

        /// <summary>
        /// 新创建一个LetterBgImgView对象实例
        /// </summary>
        public LetterBgImgView()
        {
            // InitializeComponent loads the paired XAML. The property defaults do not depend on
            // this call, because they come from the static registrations.
            InitializeComponent();
        }

        /// <summary>
        /// 依据深浅色模式修改添加平铺图像的相关属性
        /// </summary>
        /// <param name="isDeepColorMode">是否为深色模式</param>
        /// <returns>是否修改成功</returns>
        public override bool ChangeColor(bool isDeepColorMode)
        {
            // When the mode already matches, the method returns false and writes nothing. For
            // example, a second ChangeColor(true) right after a first one returns false.
            if (this.isDeepColorMode != isDeepColorMode)//如有需要才修改颜色值
            {
                // The flag is stored before the colours are written, so it already shows the
                // requested mode while the property changes below are raised.
                this.isDeepColorMode = isDeepColorMode;
                if (!isDeepColorMode)//设置浅色模式下的颜色
                {
                    // Light palette: grey strokes at full opacity on a white background.
                    this.Path1Brush = "#5E5E5E";
                    this.Path1Opacity = 1;
                    this.Path2Brush = "#00AB47";
                    this.RectBrush = "#5E5E5E";
                    this.RectOpacity = 1;
                    this.ControlBackground = "#FFFFFF";
                }
                else//设置深色模式下的颜色
                {
                    // Dark palette: white strokes at 0.6 opacity on a #1C1C1C background. These
                    // are the same values as the static defaults.
                    this.Path1Brush = "#FFFFFF";
                    this.Path1Opacity = 0.6;
                    this.Path2Brush = "#00AB47";
                    this.RectBrush = "#FFFFFF";
                    this.RectOpacity = 0.6;
                    this.ControlBackground = "#1C1C1C";
                }
                // True is returned only on this path, after all six values have been written for
                // the new mode.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取字母样式路径颜色属性的默认值
        /// </summary>
        /// <returns>属性的默认值</returns>
        private static string GetPath1BrushValue() => "#FFFFFF";//浅色模式为：#5E5E5E  深色模式为：#FFFFFF

        /// <summary>
        /// 获取字母样式路径透明度属性的默认值
        /// </summary>
        /// <returns>属性的默认值</returns>
        //浅色模式为：1  深色模式为：0.6
        private static double GetPath1OpacityValue() => 0.6;

        /// <summary>
        /// 获取单点样式路径颜色属性的默认值
        /// </summary>
        /// <returns>属性的默认值</returns>
        private static string GetPath2BrushValue() => "#00AB47";

        /// <summary>
        /// 获取单点样式边框颜色属性的默认值
        /// </summary>
        /// <returns>属性的默认值</returns>
        private static string GetRectBrushValue() => "#FFFFFF";//浅色模式为：#5E5E5E  深色模式为：#FFFFFF

        /// <summary>
        /// 获取单点样式边框透明度属性的默认值
        /// </summary>
        /// <returns>属性的默认值</returns>
        //浅色模式为：1  深色模式为：0.6
        private static double GetRectOpacityValue() => 0.6;
    }
}
