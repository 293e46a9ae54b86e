/*
 * A tiled background view with three hex colour dependency properties. Because the class opts in
 * to Json.NET serialization, they are written under their JsonProperty names. The static defaults
 * equal the dark palette, where Line1Brush and PathBrush share #BBBFBC and Line2Brush is white.
 * ChangeColor rewrites all three, plus the inherited ControlBackground, only when the requested
 * mode differs from the inherited isDeepColorMode flag. It returns whether it made that change.
 */
using Newtonsoft.Json;
using RG.WPF.BackgroundImages.Models;
using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.BackgroundImages.UIControls
{
    /// <summary>
    /// StaveBgImgView.xaml 的交互逻辑
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public partial class StaveBgImgView : BgViewBase
    {
        /// <summary>
        /// 画笔H的右侧线颜色
        /// </summary>
        [JsonProperty("Line1Brush")]
        public string Line1Brush
        {
            // Forwards only to GetValue/SetValue, because bindings and XAML go through
            // Line1BrushProperty and skip this wrapper. The string cast matches the registered
            // type.
            get { return (string)GetValue(Line1BrushProperty); }
            set { SetValue(Line1BrushProperty, value); }
        }
        /// <summary>
        /// 画笔H的左侧线颜色
        /// </summary>
        [JsonProperty("Line2Brush")]
        public string Line2Brush
        {
            get { return (string)GetValue(Line2BrushProperty); }
            set { SetValue(Line2BrushProperty, value); }
        }
        /// <summary>
        /// 横线路径颜色
        /// </summary>
        [JsonProperty("PathBrush")]
        public string PathBrush
        {
            // Unlike the two line colours, this horizontal path is darker than them in light mode
            // (#222822 against #5E5E5E) but matches Line1Brush in dark mode.
            get { return (string)GetValue(PathBrushProperty); }
            set { SetValue(PathBrushProperty, value); }
        }

        /// <summary>
        /// 画笔H的右侧线颜色的依赖属性
        /// </summary>
        public static readonly DependencyProperty Line1BrushProperty =
            DependencyProperty.Register("Line1Brush", typeof(string), typeof(StaveBgImgView), new PropertyMetadata(GetLine1BrushValue()));
        /// <summary>
        /// 画笔H的左侧线颜色的依赖属性
        /// </summary>
        public static readonly DependencyProperty Line2BrushProperty =
            DependencyProperty.Register("Line2Brush", typeof(string), typeof(StaveBgImgView), new PropertyMetadata(GetLine2BrushValue()));
        /// <summary>
        /// 横线路径颜色的依赖属性
        /// </summary>
        public static readonly DependencyProperty PathBrushProperty =
            DependencyProperty.Register("PathBrush", typeof(string), typeof(StaveBgImgView), new PropertyMetadata(GetPathBrushValue()));

        /// <summary>
        /// 新创建一个StaveBgImgView对象实例
        /// </summary>
        public StaveBgImgView()
        {
            // InitializeComponent loads the paired XAML. The dark-palette defaults come from the
            // static registrations and exist before this runs.
            InitializeComponent();
        }

        /// <summary>
        /// 依据深浅色模式修改添加平铺图像的相关属性
        /// </summary>
        /// <param name="isDeepColorMode">是否为深色模式</param>
        /// <returns>是否修改成功</returns>
        public override bool ChangeColor(bool isDeepColorMode)
        {
            // When the mode is unchanged, the method returns false without writing. For example,
            // calling ChangeColor(false) twice in a row makes the second call return false.
            if (this.isDeepColorMode != isDeepColorMode)//如有需要才修改颜色值
            {
                this.isDeepColorMode = isDeepColorMode;
                if (!isDeepColorMode)//设置浅色模式下的颜色
                {
                    // Light palette: both lines are grey #5E5E5E, on a white background.
                    this.Line1Brush = "#5E5E5E";
                    this.Line2Brush = "#5E5E5E";
                    this.PathBrush = "#222822";
                    this.ControlBackground = "#FFFFFF";
                }
                else//设置深色模式下的颜色
                {
                    // Dark palette: the two lines differ here, with Line1Brush #BBBFBC and
                    // Line2Brush white, unlike light mode where they match. These values repeat
                    // the static defaults.
                    this.Line1Brush = "#BBBFBC";
                    this.Line2Brush = "#FFFFFF";
                    this.PathBrush = "#BBBFBC";
                    this.ControlBackground = "#1C1C1C";
                }
                // True is returned only on this path, after all four values are written for the
                // new mode.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取画笔H的右侧线颜色属性的默认值
        /// </summary>
        /// <returns>属性的默认值</returns>
        private static string GetLine1BrushValue() => "#BBBFBC";

        /// <summary>
        /// 获取画笔H的左侧线颜色属性的默认值
        /// </summary>
        /// <returns>属性的默认值</returns>
        private static string GetLine2BrushValue() => "#FFFFFF";

        /// <summary>
        /// 获取横线路径颜色属性的默认值
        /// </summary>
        /// <returns>属性的默认值</returns>
        private static string GetPathBrushValue() => "#BBBFBC";
    }
}
