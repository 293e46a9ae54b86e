using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// 面包屑导航(BreadcrumbNavigation)的一级：显示的名称、对应的文件夹模型、宽度与是否显示
    /// </summary>
    public class Crumb : NotifyObject
    {
        private string address;
        /// <summary>
        /// 显示的名称
        /// </summary>
        public string Address
        {
            get { return address; }
            set { address = value; RaisePropertyChanged("Address"); }
        }

        /// <summary>
        /// 对应的文件夹模型(CloudFileModel 或 NativeFileModel)
        /// </summary>
        public object BindingData { get; set; }

        private double width;
        public double Width
        {
            get { return width; }
            set { width = value; RaisePropertyChanged("Width"); }
        }

        private bool isVisibility = true;
        /// <summary>
        /// 路径过长时中间的层级隐藏
        /// </summary>
        public bool IsVisibility
        {
            get { return isVisibility; }
            set { isVisibility = value; RaisePropertyChanged("IsVisibility"); }
        }

        public override string ToString()
        {
            return Address;
        }

        /// <summary>
        /// 面包屑随路径走：加在末尾的一级(进入的文件夹)被选中；选中前面的一级时去掉它后面的各级。
        /// 第0级是根目录，第1级是“...”占位，都不由添加选中，选中占位也不删
        /// </summary>
        public static void Follow(BreadcrumbNavigation breadPath)
        {
            ((INotifyCollectionChanged)breadPath.Items).CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex > 1)
                {
                    breadPath.Dispatcher.BeginInvoke(new Action(() => breadPath.SelectedIndex = breadPath.Items.Count - 1), DispatcherPriority.Loaded);
                }
            };
            breadPath.SelectionChanged += (s, e) =>
            {
                var crumbs = breadPath.ItemsSource as IList<Crumb>;
                int index = breadPath.SelectedIndex;
                if (crumbs == null || index < 0 || index == 1)
                {
                    return;
                }
                while (crumbs.Count > Math.Max(index + 1, 2))
                {
                    crumbs.RemoveAt(crumbs.Count - 1);
                }
            };
        }
    }
}
