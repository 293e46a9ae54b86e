/*
 * A line of a given level that records the box owning it and forwards IBoxLine's point translation
 * to the class's own TranslatePoint.
 */
using RG.WPF.Chemist.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.Chemist.Controls
{
    public class SubLine : BaseBoxLine, ISubLine, IBoxOwned
    {
        public IBox Owner { get; set; }
        public SubLine(int level) : base(level)
        {
        }

        Point IBoxLine.TranslatePoint(Point point, UIElement element)
        {
            return this.TranslatePoint(point, element);
        }
    }
}
