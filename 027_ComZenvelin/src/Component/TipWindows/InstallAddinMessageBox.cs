using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using System;
using System.Diagnostics;
using System.Windows;

namespace Com.Zenvelin.Component.TipWindows
{
    /// <summary>
    /// 未安装PPT插件的提示框（资源库与云盘共用）：确认后以管理员身份静默运行插件安装程序；
    /// 取消时若给了文件路径，则用系统默认程序打开该文件
    /// </summary>
    public static class InstallAddinMessageBox
    {
        private const string AddinSetupFile = "RGAddin.exe";

        /// <param name="owner">所属窗口</param>
        /// <param name="isScreen">大屏上提示框保持置顶</param>
        /// <param name="filePath">要打开的文件，可为空</param>
        public static void ShowMessage(Window owner, bool isScreen, string filePath)
        {
            MessageBoxResult result = MateMessageBox.Show(new MsgInfo
            {
                FirstMsg = SR.GetString("未安装PPT插件，无法放映课件"),
                SecMsg = SR.GetString("是否立即安装PPT插件？"),
                Owner = owner,
                BtnType = MessageBoxButton.OKCancel,
                BIcon = MessageBoxImage.Exclamation,
                OkContent = SR.GetString("安装"),
                CancleContent = SR.GetString("取消"),
                KeepTopmost = isScreen
            });
            if (result == MessageBoxResult.OK)
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = System.IO.Path.Combine(Constants.LocalFolder, AddinSetupFile),
                        Verb = "runas",
                        WorkingDirectory = Constants.LocalFolder,
                        UseShellExecute = true,
                        Arguments = "/S"
                    });
                }
                catch (Exception ex)
                {
                    // 用户拒绝提权时抛出 Win32Exception
                    LogUtil.Log.Error("InstallAddinMessageBox", ex);
                }
            }
            else if (!string.IsNullOrEmpty(filePath))
            {
                FileUtil.StartProcess("explorer.exe", "\"" + filePath + "\"");
            }
        }
    }
}
