/*
 * Code-behind of a XAML control that exposes dependency properties for styling and binding. With
 * their defaults the control starts unrecognized, with both visibility properties Collapsed and a
 * transparent background.
 */
namespace Com.Zenvelin.WhiteBoard
{
    #region using

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using Com.Zenvelin.MateFiles.Pages;

#endregion using

    /// <summary>
    ///     MultiSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class MultiSelectControl
    {
        #region 构造函数

        /// <summary>
        ///    更多窗口
        /// </summary>
        public MultiSelectControl()
        {
            // Loads the XAML-defined content; the named elements exist only after this call.
            this.InitializeComponent();
            this.PreviewMouseDown += (s , e) => { };
            this.SizeChanged += (s , e) => {  };
        }

        #endregion
        
        /// <summary>
        /// Defaults to false. Bindings, styles and animations set the value through the dependency
        /// property system and bypass the CLR wrapper below, so logic added to a wrapper setter
        /// would not run for them.
        /// </summary>
        public static readonly DependencyProperty IsRecognizedProperty = DependencyProperty.Register("IsRecognized", typeof(bool), typeof(MultiSelectControl), new PropertyMetadata(false));

        /// <summary>
        /// 是否识别
        /// </summary>
        public bool IsRecognized
        {
            get { return (bool)GetValue(IsRecognizedProperty); }
            set { SetValue(IsRecognizedProperty, value); }
        }

        #region private methods

        /// <summary>
        /// Defaults to Collapsed, so whatever binds to it stays hidden until it is set to Visible.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MultiSelectVisibilityProperty =
            DependencyProperty.Register("MultiSelectVisibility", typeof(Visibility), typeof(MultiSelectControl),
                                        new System.Windows.PropertyMetadata(System.Windows.Visibility.Collapsed));

        public System.Windows.Visibility MultiSelectVisibility
        {
            get
            {
                return (System.Windows.Visibility)this.GetValue(MultiSelectVisibilityProperty);
            }

            set
            {
                this.SetValue(MultiSelectVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Defaults to Brushes.Transparent, a shared frozen brush.
        /// </summary>
        public static readonly DependencyProperty MultiSelectBackgroundProperty =
            DependencyProperty.Register("MultiSelectBackground", typeof(Brush), typeof(MultiSelectControl),
                                        new PropertyMetadata(Brushes.Transparent));

        public Brush MultiSelectBackground
        {
            get { return (Brush)GetValue(MultiSelectBackgroundProperty); }
            set { SetValue(MultiSelectBackgroundProperty, value); }
        }

        /// <summary>
        /// 多选控件可见性
        /// </summary>
        public static readonly DependencyProperty MultiRectVisibilityProperty =
            DependencyProperty.Register("MultiRectVisibility", typeof(Visibility), typeof(MultiSelectControl),
                                        new PropertyMetadata(Visibility.Collapsed));

        public Visibility MultiRectVisibility
        {
            get { return (Visibility)GetValue(MultiRectVisibilityProperty); }
            set { SetValue(MultiRectVisibilityProperty, value); }
        }

        #endregion
    }
}
