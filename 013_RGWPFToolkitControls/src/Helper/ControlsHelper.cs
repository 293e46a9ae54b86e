using System.Windows;

namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// 控件附加属性：圆角、字体图标、装饰箭头、内容边距，供控件样式绑定
    /// </summary>
    public static class ControlsHelper
    {
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached(
            "CornerRadius", typeof(CornerRadius), typeof(ControlsHelper), new FrameworkPropertyMetadata(new CornerRadius(0)));

        public static CornerRadius GetCornerRadius(DependencyObject d)
        {
            return (CornerRadius)d.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(DependencyObject d, CornerRadius value)
        {
            d.SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// 字体图标
        /// </summary>
        public static readonly DependencyProperty IconfontProperty = DependencyProperty.RegisterAttached(
            "Iconfont", typeof(string), typeof(ControlsHelper), new FrameworkPropertyMetadata(string.Empty));

        public static string GetIconfont(DependencyObject d)
        {
            return (string)d.GetValue(IconfontProperty);
        }

        public static void SetIconfont(DependencyObject d, string value)
        {
            d.SetValue(IconfontProperty, value);
        }

        /// <summary>
        /// 是否显示弹框的指示箭头
        /// </summary>
        public static readonly DependencyProperty ShowAdorProperty = DependencyProperty.RegisterAttached(
            "ShowAdor", typeof(bool), typeof(ControlsHelper), new FrameworkPropertyMetadata(false));

        public static bool GetShowAdor(DependencyObject d)
        {
            return (bool)d.GetValue(ShowAdorProperty);
        }

        public static void SetShowAdor(DependencyObject d, bool value)
        {
            d.SetValue(ShowAdorProperty, value);
        }

        /// <summary>
        /// 显示或隐藏弹框内容的指示箭头
        /// </summary>
        public static void SetContenControlAngleVisibility(this System.Windows.Controls.ContentControl control, Visibility visibility)
        {
            SetShowAdor(control, visibility == Visibility.Visible);
        }

        /// <summary>
        /// 内容边距
        /// </summary>
        public static readonly DependencyProperty ContentThicknessProperty = DependencyProperty.RegisterAttached(
            "ContentThickness", typeof(Thickness), typeof(ControlsHelper), new FrameworkPropertyMetadata(new Thickness(0)));

        public static Thickness GetContentThickness(DependencyObject d)
        {
            return (Thickness)d.GetValue(ContentThicknessProperty);
        }

        public static void SetContentThickness(DependencyObject d, Thickness value)
        {
            d.SetValue(ContentThicknessProperty, value);
        }
    }
}
