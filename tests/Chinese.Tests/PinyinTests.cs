using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JiebaNet.Segmenter;
using RG.WPF.Chinese.BLL;
using Xunit;

namespace Chinese.Tests
{
    /// <summary>
    /// The card's pinyin path (CharactersControl.GetPinyin): jieba cuts the text, the phrase table gives each
    /// phrase's pinyin, ExtractPinyinExact hands out one pinyin per character.
    /// </summary>
    public class PinyinTests
    {
        private static string PhraseDb()
        {
            var file = Path.Combine(Path.GetTempPath(), "chinese-tests-" + Guid.NewGuid().ToString("N") + ".db");
            using (var conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE Phrases (ID INTEGER PRIMARY KEY, Phrase TEXT, Pinyin TEXT);" +
                                      "INSERT INTO Phrases (Phrase, Pinyin) VALUES ('我们', 'wǒ men'), ('行人', 'xíng rén'), ('银行', 'yín háng');";
                    cmd.ExecuteNonQuery();
                }
            }
            return file;
        }

        [Fact]
        public async Task Phrase_GetsEachCharactersPinyinFromItsPhrase()
        {
            var cuts = new JiebaSegmenter().Cut("我们去银行").ToList();
            Assert.Equal(new[] { "我们", "去", "银行" }, cuts);

            var phrases = await new BLLChinesePhrases("data source=" + PhraseDb() + ";version=3;").FindAllAsync("Phrase", cuts.ToArray());
            var exacts = BLLChinesePhrases.ExtractPinyinExact(cuts, phrases);

            Assert.Equal("我们去银行", string.Concat(exacts.Select(it => it.Character)));
            // 行 reads háng in 银行; 去 is in no phrase row.
            Assert.Equal(new[] { "wǒ", "men", "", "yín", "háng" }, exacts.Select(it => it.Pinyin));
            Assert.Equal("银行", exacts[4].Phrase);
        }

        [Fact]
        public void WithoutPhraseTable_StillOneEntryPerCharacter()
        {
            // Cells index the result in parallel with the typed text, so a missing database must not shorten it.
            var cuts = new JiebaSegmenter().Cut("去银行").ToList();
            var phrases = new BLLChinesePhrases("data source=" + Path.Combine(Path.GetTempPath(), "none", "missing.db")).FindAll("Phrase", cuts.ToArray());

            var exacts = BLLChinesePhrases.ExtractPinyinExact(cuts, phrases);
            Assert.Equal(3, exacts.Count);
            Assert.All(exacts, it => Assert.Equal("", it.Pinyin));
            Assert.Equal(3, BLLChinesePhrases.ExtractPinyinExact(cuts, null).Count);
        }
    }
}
