/*
 * Collects poetry items for export in a small draggable, always-on-top window and hands the real
 * work to a PoetryExportWindowViewModel. The caller sets an insert callback, adds PoetryInfo and
 * PoetryAuthor pairs, shows the window and then calls ExportItems. A preview element can be put
 * into or cleared from the content host. Whenever the window becomes visible with no queued items,
 * it hides itself again.
 */
using log4net;
using Newtonsoft.Json;
using RG.WPF.Poetry.Controls;
using System.Windows;
using System;
using Com.Zenvelin.SQLite.Model;
using System.Windows.Media.Animation;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using RG.WPF.Toolkit.Base;
using System.Windows.Controls;
using Com.Zenvelin.MateAddin.ViewModels;
using System.Windows.Input;
using System.Windows.Interop;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// PoetryExportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PoetryExportWindow : Window, IClassToolWindow
    {

        /// <summary>
        /// Created once in the constructor and used as the DataContext, so XAML bindings and the
        /// forwarding methods below work on the same instance.
        /// </summary>
        private PoetryExportWindowViewModel vieModel;
        private Action<string, string> insertAction;

        public PoetryExportWindow()
        {
            InitializeComponent();
            vieModel = new PoetryExportWindowViewModel(this);
            DataContext = vieModel;
            // Scales the designed height of 545 by the screen scale; for example, a scale of 1.5
            // gives 817.5.
            viewbox.Height = 545 * Com.Zenvelin.Utils.ScreenUtil.ActialWindowScale;
            this.IsVisibleChanged += PoetryExportWindow_IsVisibleChanged;
            Topmost = true;
        }

        private void PoetryExportWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue arrives boxed, so its type is checked before the cast, and only the change
            // to visible is handled.
            if ((e.NewValue is bool) && (bool)e.NewValue)
            {
                if (vieModel.PoetryInfos.Count == 0)
                {
                    // With an empty queue there is nothing to export, so showing the window is
                    // undone at once.
                    this.Hide();
                }
            }
        }

        /// <summary>
        /// 设置诗词预览元素
        /// </summary>
        /// <param name="element"></param>
        public void SetContent(UIElement element)
        {
            this.content.Child = element;
        }


        /// <summary>
        /// 清空诗词预览
        /// </summary>
        public void ClearContent()
        {
            this.content.Child = null;
        }


        public void SetInsertAction(Action<string, string> insertAction)
        {
            // Kept locally and also passed to the view model, so it must be set before ExportItems
            // runs.
            this.insertAction = insertAction;
            vieModel.SetInsertAction(insertAction);
        }

        public void AddExportItem(PoetryInfo info, PoetryAuthor author)
        {
            vieModel.AddExportItem(info, author);
        }

        public void ExportItems()
        {
            vieModel.ExportItems();
        }


        private void Window_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any left-button press on the window starts a native drag, so the window can be moved
            // from anywhere.
            DragMove();
        }

        public void Cancel()
        {
            vieModel.Cancel();
        }
    }
}
