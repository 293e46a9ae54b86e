namespace Com.Zenvelin.WhiteBoard.UIControls
{
    /// <summary>
    /// 用户面板按钮的图标文字 (userhead.xaml 通过 x:Static 引用), 用通用的 Unicode 符号
    /// </summary>
    public static class VectorResources
    {
        /// <summary>
        /// 我的云盘
        /// </summary>
        public static string PingIcon => "\u2601";

        /// <summary>
        /// 退出登录
        /// </summary>
        public static string LogoutIcon => "\u23FB";

        /// <summary>
        /// 帮助
        /// </summary>
        public static string MainHelpIcon => "?";

        /// <summary>
        /// 关闭
        /// </summary>
        public static string CloseIcon => "\u2715";

        /// <summary>
        /// 返回桌面
        /// </summary>
        public static string DeskTopIcon => "\u25AD";

        /// <summary>
        /// 关闭横幅
        /// </summary>
        public static string CloseBannerIcon => "\u2715";
    }
}
