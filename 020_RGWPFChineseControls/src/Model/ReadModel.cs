namespace RG.WPF.Chinese.Model
{
    /// <summary>
    /// 朗读的一个字：汉字与其读音（Phoneme）
    /// </summary>
    public class ReadModel
    {
        public string Character { get; set; }

        public string Phoneme { get; set; }
    }
}
