/*
 * A tiled background view with two hex colour dependency properties, MattsLineBrush and RectBrush.
 * Because the class opts in to Json.NET serialization, both are written under their JsonProperty
 * names. ChangeColor switches palettes only when the requested mode differs from the inherited
 * isDeepColorMode flag. Both palettes assign the two lines the same colours, so only the inherited
 * ControlBackground differs between light and dark.
 */
using Newtonsoft.Json;
using RG.WPF.BackgroundImages.Models;
using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.BackgroundImages.UIControls
{
    /// <summary>
    /// MattsBgImgView.xaml 的交互逻辑
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public partial class MattsBgImgView : BgViewBase
    {
        /// <summary>
        /// Matts分界线颜色
        /// </summary>
        [JsonProperty("MattsLineBrush")]
        public string MattsLineBrush
        {
            // Only forwards to the dependency property, because bindings bypass this wrapper. The
            // string cast matches the registered type.
            get { return (string)GetValue(MattsLineBrushProperty); }
            set { SetValue(MattsLineBrushProperty, value); }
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
        /// Matts分界线颜色的依赖属性
        /// </summary>
        public static readonly DependencyProperty MattsLineBrushProperty =
            DependencyProperty.Register("MattsLineBrush", typeof(string), typeof(MattsBgImgView), new PropertyMetadata(GetMattsLineBrushValue()));
        /// <summary>
        /// 单点样式边框颜色的依赖属性
        /// </summary>
        public static readonly DependencyProperty RectBrushProperty =
            DependencyProperty.Register("RectBrush", typeof(string), typeof(MattsBgImgView), new PropertyMetadata(GetRectBrushValue()));

        /// <summary>
        /// 新创建一个MattsBgImgView对象实例
        /// </summary>
        public MattsBgImgView()
        {
            // Both colour defaults come from the static registrations. They already equal the
            // values ChangeColor assigns in either mode.
            InitializeComponent();
        }

        /// <summary>
        /// 依据深浅色模式修改添加平铺图像的相关属性
        /// </summary>
        /// <param name="isDeepColorMode">是否为深色模式</param>
        /// <returns>是否修改成功</returns>
        public override bool ChangeColor(bool isDeepColorMode)
        {
            // When the mode is unchanged, the method returns false without touching any property.
            if (this.isDeepColorMode != isDeepColorMode)//如有需要才修改颜色值
            {
                this.isDeepColorMode = isDeepColorMode;
                if (!isDeepColorMode)//设置浅色模式下的颜色
                {
                    this.MattsLineBrush = "#4DC47E";
                    this.RectBrush = "#00AB47";
                    // The white background is the only light-mode value that differs from the dark
                    // branch, which uses #1C1C1C.
                    this.ControlBackground = "#FFFFFF";
                }
                else//设置深色模式下的颜色
                {
                    this.MattsLineBrush = "#4DC47E";
                    this.RectBrush = "#00AB47";
                    this.ControlBackground = "#1C1C1C";
                }
                // True means the mode flag and all three values were rewritten, even though the
                // two line colours are identical in both branches.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取短线分界线颜色属性的默认值
        /// </summary>
        /// <returns>属性的默认值</returns>
        private static string GetMattsLineBrushValue() => "#4DC47E";

        /// <summary>
        /// 获取单点样式边框颜色属性的默认值
        /// </summary>
        /// <returns>属性的默认值</returns>
        private static string GetRectBrushValue() => "#00AB47";
    }
}
