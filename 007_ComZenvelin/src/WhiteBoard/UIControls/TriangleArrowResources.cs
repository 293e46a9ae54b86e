namespace Com.Zenvelin.WhiteBoard.UIControls
{
    /// <summary>
    /// 提示框指示箭头的图标文字 (userhead.xaml 通过 x:Static 引用)
    /// </summary>
    public static class TriangleArrowResources
    {
        /// <summary>
        /// 向下的箭头
        /// </summary>
        public static string DownIcon => "\u25BC";
    }
}
