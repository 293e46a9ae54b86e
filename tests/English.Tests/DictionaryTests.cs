using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RG.WPF.English.BLL;
using Xunit;

namespace English.Tests
{
    /// <summary>
    /// The look-up behind the word card (LassoTool's FindValue/FindPhraseLikeWord/FindAllByWords, and FindWord that
    /// the dictionary window runs), on a tiny database made from the shipped ecdict.sql.
    /// </summary>
    public class DictionaryTests
    {
        private static string Db()
        {
            var file = Path.Combine(Path.GetTempPath(), "english-tests-" + Guid.NewGuid().ToString("N") + ".db");
            using (var schema = new StreamReader(typeof(BLLECDict).Assembly.GetManifestResourceStream("RG.WPF.English.ecdict.sql")))
            using (var conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = schema.ReadToEnd() +
                        "INSERT INTO ECDict (Word, Phonetic, Translation, Synonym) VALUES " +
                        "('big', 'bɪg', 'a. 大的', 'large,huge')," +
                        "('large', 'lɑːdʒ', 'a. 大的；广泛的', '')," +
                        "('big apple', '', 'n. 纽约市', '')," +
                        "('apple', 'ˈæpl', 'n. 苹果' || char(10) || 'n. 苹果树', '')," +
                        "('apple pie', '', 'n. 苹果派', '')," +
                        "('pineapple juice', '', 'n. 菠萝汁', '')," +
                        "('applesauce', '', 'n. 苹果酱', '');";
                    cmd.ExecuteNonQuery();
                }
            }
            return file;
        }

        private static BLLECDict Bll(string file) => new BLLECDict("data source=" + file + ";version=3;");

        [Fact]
        public async Task Word_FoundWithPhoneticTranslationPhrasesAndSynonyms()
        {
            var ecdict = await Bll(Db()).FindWord(" big ");

            Assert.Equal("big", ecdict.Word);
            Assert.Equal("bɪg", ecdict.Phonetic);
            Assert.Equal("a. 大的", ecdict.Translation);
            Assert.Equal(new[] { "large", "huge" }, ecdict.Synonym);
            Assert.Equal(new[] { "big apple" }, ecdict.Phrase.Select(it => it.Word));
            // huge has no entry of its own, so only large is shown
            Assert.Equal(new[] { "large" }, ecdict.Synonyms.Select(it => it.Word));
            Assert.Equal("a. 大的；广泛的", ecdict.Synonyms[0].Translation);

            var apple = await Bll(Db()).FindValue<string>("Word", "apple");
            Assert.Equal("n. 苹果\nn. 苹果树", apple.Translation);
            Assert.Empty(apple.Synonym);
        }

        [Fact]
        public async Task Phrases_HoldTheWholeWord_PagedInWordOrder()
        {
            var bll = Bll(Db());

            // LassoTool passes the recognition result untrimmed; applesauce and pineapple juice only hold the letters
            Assert.Equal(new[] { "apple pie", "big apple" }, (await bll.FindPhraseLikeWord("apple \n", 0, 20)).Select(it => it.Word));
            Assert.Equal(new[] { "big apple" }, (await bll.FindPhraseLikeWord("apple", 1, 20)).Select(it => it.Word));
            Assert.Equal(new[] { "apple pie" }, (await bll.FindPhraseLikeWord("APPLE", 0, 1)).Select(it => it.Word));
            Assert.Equal(new[] { "large", "big" }, (await bll.FindAllByWords(new[] { "large", "huge", "big" }.ToList())).Select(it => it.Word));
        }

        [Fact]
        public async Task Miss_GivesNull_AndAMissingDictionaryIsNotCreated()
        {
            Assert.Null(await Bll(Db()).FindWord("applepie"));
            Assert.Null(await Bll(Db()).FindValue<string>("Word; DROP TABLE ECDict", "apple"));

            // without the installed file: no hit, and no empty ecdict.db that would pass for the real one
            var missing = Path.Combine(Path.GetTempPath(), "english-tests-" + Guid.NewGuid().ToString("N") + ".db");
            Assert.Null(await Bll(missing).FindWord("apple"));
            Assert.Empty(await Bll(missing).FindPhraseLikeWord("apple", 0, 20));
            Assert.False(File.Exists(missing));
        }
    }
}
