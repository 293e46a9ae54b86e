using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.SQLite.Bll;
using log4net;
using RG.WPF.Chinese.Model;

namespace RG.WPF.Chinese.BLL
{
    /// <summary>
    /// 词组拼音表（汉字库中的 Phrases 表）
    /// </summary>
    public class BLLChinesePhrases : BLLBase<Phrases>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BLLChinesePhrases));

        private string connectionString;

        public BLLChinesePhrases(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// 查询字段值为其中任意一个的全部词组；出错时记日志，返回已读到的
        /// </summary>
        public List<Phrases> FindAll(string field, string[] values)
        {
            var finds = new List<Phrases>();
            try
            {
                // 字段名不能作为参数，只放行普通标识符
                if (!Regex.IsMatch(field, "^[A-Za-z_][A-Za-z0-9_]*$"))
                    throw new ArgumentException("Invalid field name", "field");
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        var names = values.Select((it, i) => "@v" + i).ToArray();
                        cmd.CommandText = string.Format("Select * from {0} WHERE {1} IN ({2})", TableName, field, string.Join(",", names));
                        for (int i = 0; i < values.Length; i++)
                        {
                            cmd.Parameters.AddWithValue("v" + i, values[i]);
                        }
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                        {
                            DataTable dataTable = new DataTable();
                            adapter.Fill(dataTable);
                            foreach (DataRow row in dataTable.Rows)
                            {
                                finds.Add(new Phrases() { Phrase = row["Phrase"].ToString(), Pinyin = row["Pinyin"].ToString() });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return finds;
        }

        public Task<List<Phrases>> FindAllAsync(string field, string[] values)
        {
            return Task.Run(() => FindAll(field, values));
        }

        /// <summary>
        /// 将对应的拼音提取出来
        /// </summary>
        /// <param name="cuts"></param>
        /// <param name="phrases"></param>
        /// <returns></returns>
        public static List<PinyinExact> ExtractPinyinExact(List<string> cuts, List<Phrases> phrases)
        {
            var exacts = new List<PinyinExact>();
            try
            {
                Dictionary<string, string> phraseDic = phrases?.ToDictionary(it => it.Phrase, it => it.Pinyin);
                cuts.ForEach(cut =>
                {
                    var curPinyins = phraseDic != null && phraseDic.ContainsKey(cut) ? phraseDic[cut] : "";
                    for (int i = 0; i < cut.ToArray().Length; i++)
                    {
                        PinyinExact pinyinExact = new PinyinExact()
                        {
                            Phrase = cut,
                            Character = cut.ToArray()[i].ToString(),
                            Pinyin = curPinyins.Split(' ').Length > i ? curPinyins.Split(' ')[i] : "",
                        };
                        exacts.Add(pinyinExact);
                    }
                });
            }
            catch (Exception e)
            {
                log.Error(e.StackTrace);
            }
            return exacts;
        }
    }
}
