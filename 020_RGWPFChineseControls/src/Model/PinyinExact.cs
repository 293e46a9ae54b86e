namespace RG.WPF.Chinese.Model
{
    /// <summary>
    /// 分词后每个单字在所在词组中的拼音
    /// </summary>
    public class PinyinExact
    {
        /// <summary>
        /// 所在词组
        /// </summary>
        public string Phrase { get; set; }

        public string Character { get; set; }

        public string Pinyin { get; set; }
    }
}
