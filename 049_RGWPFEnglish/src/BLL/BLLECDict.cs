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
using RG.WPF.English.Model;

namespace RG.WPF.English.BLL
{
    /// <summary>
    /// 英汉词典（程序目录下随安装程序提供的 ecdict.db 中的 ECDict 表，见 ecdict.sql）
    /// </summary>
    public class BLLECDict : BLLBase<ECDict>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BLLECDict));

        private string connectionString;

        public BLLECDict(string connectionString) : base("ECDict")
        {
            // 词典未下载时不新建空库文件，否则会被当成已下载
            this.connectionString = new SQLiteConnectionStringBuilder(connectionString) { FailIfMissing = true }.ToString();
        }

        /// <summary>
        /// 查询字段等于该值的第一条词条；找不到或出错时为 null
        /// </summary>
        public Task<ECDict> FindValue<TV>(string field, TV fieldValue)
        {
            return Task.Run(() =>
            {
                // 字段名不能作为参数，只放行普通标识符
                if (!Regex.IsMatch(field, "^[A-Za-z_][A-Za-z0-9_]*$"))
                {
                    log.Error("Invalid field name: " + field);
                    return null;
                }
                return Query(string.Format("Select * from {0} WHERE {1}=@value LIMIT 1", TableName, field), cmd => cmd.Parameters.AddWithValue("value", fieldValue)).FirstOrDefault();
            });
        }

        /// <summary>
        /// 含该词（整词）的词组，按词组排序，从第 start 条起最多 count 条
        /// </summary>
        public Task<List<ECDict>> FindPhraseLikeWord(string word, int start, int count)
        {
            return Task.Run(() => Query(string.Format("Select * from {0} WHERE Word LIKE '% %' AND (' ' || Word || ' ') LIKE @like ORDER BY Word LIMIT @count OFFSET @start", TableName), cmd =>
            {
                cmd.Parameters.AddWithValue("like", "% " + word.Trim() + " %");
                cmd.Parameters.AddWithValue("count", count);
                cmd.Parameters.AddWithValue("start", start);
            }));
        }

        /// <summary>
        /// 按词表查出各词的词条（近义词），依词表的顺序，库中没有的词不返回
        /// </summary>
        public Task<List<ECDict>> FindAllByWords(List<string> words)
        {
            return Task.Run(() =>
            {
                var names = words.Select((it, i) => "@w" + i).ToArray();
                var finds = Query(string.Format("Select * from {0} WHERE Word IN ({1})", TableName, string.Join(",", names)), cmd =>
                {
                    for (int i = 0; i < words.Count; i++)
                    {
                        cmd.Parameters.AddWithValue("w" + i, words[i]);
                    }
                });
                return finds.OrderBy(it => words.IndexOf(it.Word)).ToList();
            });
        }

        /// <summary>
        /// 查出单词的词条，连同最多 20 个词组和近义词；找不到时为 null
        /// </summary>
        public async Task<ECDict> FindWord(string word)
        {
            ECDict ecdict = await FindValue("Word", word.Trim());
            if (ecdict != null)
            {
                ecdict.Phrase = new System.Collections.ObjectModel.ObservableCollection<ECDict>(await FindPhraseLikeWord(word, 0, 20));
                if (ecdict.Synonym.Count > 0)
                {
                    ecdict.Synonyms = new System.Collections.ObjectModel.ObservableCollection<ECDict>(await FindAllByWords(ecdict.Synonym));
                }
            }
            return ecdict;
        }

        /// <summary>
        /// 执行查询，每行转成词条；出错时记日志，返回空表
        /// </summary>
        private List<ECDict> Query(string sql, Action<SQLiteCommand> addParameters)
        {
            var finds = new List<ECDict>();
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        addParameters(cmd);
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                        {
                            DataTable dataTable = new DataTable();
                            adapter.Fill(dataTable);
                            foreach (DataRow row in dataTable.Rows)
                            {
                                finds.Add(new ECDict()
                                {
                                    LocalId = Convert.ToInt32(row["ID"]),
                                    Word = row["Word"].ToString(),
                                    Phonetic = row["Phonetic"].ToString(),
                                    Translation = row["Translation"].ToString(),
                                    Synonym = row["Synonym"].ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(it => it.Trim()).ToList(),
                                });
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
    }
}
