/*
 * Picks a DataTemplate for a LassoPoetry item by its group type, looking up the resource keyed
 * "Author" or "Poetry" from the container.
 */
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.SQLite.Model;

namespace Com.Zenvelin.WhiteBoard.StyleSelector
{
    public class PoetryDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            var poetry = item as LassoPoetry;
            DataTemplate template = null;
            if (element != null && poetry != null)
            {
                switch (poetry.PoetryGroupType)
                {
                    case PoetryGroupType.Author:
                        // FindResource searches upward from the container and throws if the key is
                        // not found.
                        template = element.FindResource("Author") as DataTemplate;
                        break;
                    case PoetryGroupType.Poetry:
                        template = element.FindResource("Poetry") as DataTemplate;
                        break;
                }
            }

            // Null is returned for other items, for other group types, and for a container that is
            // not a FrameworkElement.
            return template;
        }
    }
}
