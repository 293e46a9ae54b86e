using RG.WPF.English.Controls;

namespace RG.WPF.English.Model
{
    /// <summary>
    /// 词卡保存的信息（JSON），Path 为卡片截图 png
    /// </summary>
    public class SaveECDictInfo
    {
        public string Id { get; set; }

        public string Path { get; set; }

        public ECDictControl.ECDictMode Mode { get; set; }

        /// <summary>
        /// 卡片选中的页签：0 词组，1 近义词
        /// </summary>
        public int TabSelectedIndex { get; set; }

        /// <summary>
        /// 卡片上的词条
        /// </summary>
        public ECDict ECDict { get; set; }
    }
}
