using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// 显示ItemsSource里的Visual3D，顺序与集合一致（透明的排在后面才能正确混合）
    /// </summary>
    public class ItemsVisual3D : ModelVisual3D
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(ItemsVisual3D),
            new PropertyMetadata(null, (d, e) => ((ItemsVisual3D)d).OnItemsSourceChanged(e)));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public BindingExpressionBase SetBinding(DependencyProperty property, BindingBase binding)
        {
            return BindingOperations.SetBinding(this, property, binding);
        }

        private void OnItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= Items_CollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += Items_CollectionChanged;
            Refresh();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // 单个的增删只动那一个子元素，其余的（如正被鼠标捕获的）保持在树上
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Count == 1 && e.NewItems[0] is Visual3D added
                && e.NewStartingIndex >= 0 && e.NewStartingIndex <= Children.Count)
            {
                Children.Insert(e.NewStartingIndex, added);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems.Count == 1 && e.OldItems[0] is Visual3D removed)
            {
                Children.Remove(removed);
            }
            else
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            Children.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                if (item is Visual3D visual)
                    Children.Add(visual);
            }
        }
    }
}
