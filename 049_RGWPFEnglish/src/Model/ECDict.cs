using System.Collections.Generic;
using System.Collections.ObjectModel;
using Com.Zenvelin.SQLite.Model;

namespace RG.WPF.English.Model
{
    /// <summary>
    /// 英汉词典的词条（ECDict 表的一行），词卡显示单词、音标、释义、词组和近义词
    /// </summary>
    public class ECDict : ModelBase
    {
        public string Word { get; set; }

        /// <summary>
        /// 音标
        /// </summary>
        public string Phonetic { get; set; }

        /// <summary>
        /// 中文释义，每个词性一行
        /// </summary>
        public string Translation { get; set; }

        /// <summary>
        /// 近义词（库中以逗号分隔）
        /// </summary>
        public List<string> Synonym { get; set; } = new List<string>();

        /// <summary>
        /// 含该词的词组
        /// </summary>
        public ObservableCollection<ECDict> Phrase { get; set; } = new ObservableCollection<ECDict>();

        /// <summary>
        /// 近义词的词条
        /// </summary>
        public ObservableCollection<ECDict> Synonyms { get; set; } = new ObservableCollection<ECDict>();
    }
}
