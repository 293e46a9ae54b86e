using System.ComponentModel;

namespace Com.Zenvelin.DocumentViewer.Helper
{
    /// <summary>
    /// 绑定对象的基类：属性变化时通知界面
    /// </summary>
    public class PropertyChangedObj : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
