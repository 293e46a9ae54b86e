/*
 * A tiled background view with two hex colour dependency properties, LetterRectLineBrush and
 * MattsLineBrush. Because the class opts in to Json.NET serialization, both are written under
 * their JsonProperty names. ChangeColor acts only when the requested mode differs from the
 * inherited isDeepColorMode flag. In both palettes the two lines keep the same colours (#00AB47
 * and #4DC47E), and only the inherited ControlBackground switches between white and #1C1C1C.
 */
using Newtonsoft.Json;
using RG.WPF.BackgroundImages.Models;
using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.BackgroundImages.UIControls
{
    /// <summary>
    /// MattsLetterBgImgView.xaml 的交互逻辑
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public partial class MattsLetterBgImgView : BgViewBase
    {
        /// <summary>
        /// 字母样式矩形颜色
        /// </summary>
        [JsonProperty("LetterRectLineBrush")]
        public string LetterRectLineBrush
        {
            // Forwards straight to the dependency property, because XAML and bindings use
            // LetterRectLineBrushProperty directly and never call this accessor.
            get { return (string)GetValue(LetterRectLineBrushProperty); }
            set { SetValue(LetterRectLineBrushProperty, value); }
        }
        /// <summary>
        /// Matts分界线颜色
        /// </summary>
        [JsonProperty("MattsLineBrush")]
        public string MattsLineBrush
        {
            get { return (string)GetValue(MattsLineBrushProperty); }
            set { SetValue(MattsLineBrushProperty, value); }
        }

        /// <summary>
        /// 字母样式矩形颜色的依赖属性
        /// </summary>
        public static readonly DependencyProperty LetterRectLineBrushProperty =
            DependencyProperty.Register("LetterRectLineBrush", typeof(string), typeof(MattsLetterBgImgView), new PropertyMetadata(GetLetterRectLineBrushValue()));
        /// <summary>
        /// Matts分界线颜色的依赖属性
        /// </summary>
        public static readonly DependencyProperty MattsLineBrushProperty =
            DependencyProperty.Register("MattsLineBrush", typeof(string), typeof(MattsLetterBgImgView), new PropertyMetadata(GetMattsLineBrushValue()));

        /// <summary>
        /// 新创建一个MattsLetterBgImgView对象实例
        /// </summary>
        public MattsLetterBgImgView()
        {
            // InitializeComponent loads the paired XAML. The colour defaults come from the static
            // registrations, not from this constructor.
            InitializeComponent();
        }

        /// <summary>
        /// 依据深浅色模式修改添加平铺图像的相关属性
        /// </summary>
        /// <param name="isDeepColorMode">是否为深色模式</param>
        /// <returns>是否修改成功</returns>
        public override bool ChangeColor(bool isDeepColorMode)
        {
            // A repeated call with the same mode returns false and leaves every property as it is.
            if (this.isDeepColorMode != isDeepColorMode)//如有需要才修改颜色值
            {
                this.isDeepColorMode = isDeepColorMode;
                if (!isDeepColorMode)//设置浅色模式下的颜色
                {
                    this.LetterRectLineBrush = "#00AB47";
                    this.MattsLineBrush = "#4DC47E";
                    // White background for light mode. The line colours above are the same values
                    // the dark branch assigns.
                    this.ControlBackground = "#FFFFFF";
                }
                else//设置深色模式下的颜色
                {
                    this.LetterRectLineBrush = "#00AB47";
                    this.MattsLineBrush = "#4DC47E";
                    this.ControlBackground = "#1C1C1C";
                }
                // True is returned whenever the mode flips, even though only the background value
                // actually differs between the branches.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取字母样式矩形颜色属性的默认值
        /// </summary>
        /// <returns>属性的默认值</returns>
        private static string GetLetterRectLineBrushValue() => "#00AB47";

        /// <summary>
        /// 获取短线分界线颜色属性的默认值
        /// </summary>
        /// <returns>属性的默认值</returns>
        private static string GetMattsLineBrushValue() => "#4DC47E";
    }
}
