using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.WhiteBoard.Tools;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// 套索的界面: 套索线、识别结果与操作菜单、诗词列表。数据来自 LassoTool (DataContext)
    /// </summary>
    public partial class LassoControl : UserControl
    {
        public LassoControl()
        {
            InitializeComponent();
        }

        private LassoTool Tool => DataContext as LassoTool;

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            Tool?.SearchClick.Execute(e);
        }

        private void Speek_Click(object sender, RoutedEventArgs e)
        {
            Tool?.SpeekClick.Execute(e);
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            Tool?.InsertClassTool.Execute(e);
        }

        private void Poetry_Click(object sender, RoutedEventArgs e)
        {
            Tool?.InsertPoetryClassTool.Execute((sender as FrameworkElement)?.DataContext as LassoPoetry);
        }
    }
}
