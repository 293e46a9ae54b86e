namespace RG.WPF.Physics.Controls.Model
{
    /// <summary>
    /// 平抛卡片的保存信息：高度、速度的下拉索引，频闪开关，播放按钮状态与进度，截图路径。
    /// </summary>
    public class SavePhysicsFlatThrowInfo
    {
        public string Id { get; set; }

        public string Path { get; set; }

        public int ComboboxIndexH { get; set; }

        public int ComboboxIndexV { get; set; }

        public bool IsFlashed { get; set; } = true;

        public string PlayStatus { get; set; }

        public string PlayButtonTag { get; set; }

        /// <summary>
        /// 动画进度 0~1
        /// </summary>
        public double AnimationProgress { get; set; }
    }
}
