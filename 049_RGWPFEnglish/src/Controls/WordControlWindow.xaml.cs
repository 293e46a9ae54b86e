using System.Windows;
using RG.WPF.English.Model;

namespace RG.WPF.English.Controls
{
    /// <summary>
    /// 放一张词卡的窗口，PPT 插件把词卡截成 png 插入
    /// </summary>
    public partial class WordControlWindow : Window
    {
        public WordControlWindow()
        {
            InitializeComponent();
        }

        public void SetECDictData(SaveECDictInfo info)
        {
            wordControl.SetInfo(info);
        }
    }
}
