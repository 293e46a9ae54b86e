using Com.Zenvelin.SQLite.Model;

namespace RG.WPF.Chinese.Model
{
    /// <summary>
    /// 词组表（Phrases）：词组与其拼音，拼音以空格分隔，每字一个
    /// </summary>
    public class Phrases : ModelBase
    {
        public string Phrase { get; set; }

        public string Pinyin { get; set; }
    }
}
