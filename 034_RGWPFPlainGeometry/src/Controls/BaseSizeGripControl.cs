/*
 * Base class for the grip handle controls. Setting Location stores a top-left world position and,
 * when that position is a number, places the control on its parent Canvas there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RG.WPF.PlainGeometry.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
    public abstract class BaseSizeGripControl : Control
    {
        protected Point location;
        protected Operation operation;

        /// <summary>
        /// 左上角坐标-- 世界坐标
        /// </summary>
        public Point Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
                // A NaN coordinate is still stored in location, but the Canvas position is left as
                // it was.
                if (double.IsNaN(location.X) || double.IsNaN(location.Y))
                {
                    return;
                }
                Canvas.SetLeft(this, location.X);
                Canvas.SetTop(this, location.Y);
            }
        }

        public BaseSizeGripControl()
        {
            // Turns off stylus press-and-hold, so holding a pen or finger on a handle is not
            // turned into a right-click gesture.
            SetValue(Stylus.IsPressAndHoldEnabledProperty, false);
        }
    }
}
