using System.ComponentModel;
using System.Windows.Controls;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// Control whose plain properties (such as Scale) can be bound by its parts.
    /// </summary>
    public abstract class NotifyControl : Control, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
