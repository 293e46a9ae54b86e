using System.Windows;

namespace Com.Zenvelin.Component.TipWindows
{
    /// <summary>
    /// 未安装Office或WPS、无法打开PPT的提示框（资源库与云盘共用）
    /// </summary>
    public class NoPPTMessageBox : MateMessageBox
    {
        public NoPPTMessageBox(Window owner)
            : base(new MsgInfo
            {
                FirstMsg = SR.GetString("未检测到Office或WPS，无法打开PPT课件"),
                SecMsg = SR.GetString("请安装Office或WPS后重试"),
                Owner = owner,
                BtnType = MessageBoxButton.OK,
                BIcon = MessageBoxImage.Exclamation,
                OkContent = SR.GetString("知道了")
            })
        {
        }

        public static void ShowMsgBox(Window owner)
        {
            new NoPPTMessageBox(owner).Show();
        }
    }
}
