/*
 * Holds the window's slider value, stores a remapped form of each assigned value and raises a
 * change notification for it.
 */
using Com.Zenvelin;

namespace RG.WPF.SolidGeometry.Model
{
    /// <summary>
    /// GeometryWindow.xaml
    /// VIEWMODEL
    /// </summary>
    public class GeometryWindowViewModel : NotifyObject
    {
        private double _sliderValue = 100;

        /// <summary>
        /// 滑动条
        /// </summary>
        public double SliderValue
        {
            get { return _sliderValue; }
            set
            {
                // Values up to 300 map to value × 0.3, truncated, plus 10: 100 gives 40 and 300
                // gives 100. Larger values lose 200, so 301 gives 101.
                if (value <= 300)
                {
                    var data = value / 100 * 30;
                    _sliderValue = (int)data + 10;
                }
                else
                {
                    _sliderValue = value - 200;
                }
                RaisePropertyChanged("SliderValue");
            }
        }
    }
}
