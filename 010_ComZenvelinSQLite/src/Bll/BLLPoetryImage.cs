/*
 * Queries the image table by Kind and Category and returns the WorkID text of one matching row.
 * Add, Delete and Update forward unchanged to BLLBase. FindWorksByCatogery uses a new connection
 * from the stored connection string on each call and logs any exception, returning an empty string
 * in that case or when nothing matches.
 */
using Com.Zenvelin.SQLite.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace Com.Zenvelin.SQLite.Bll
{
    /// <summary>
    /// 图片信息数据操作类
    /// </summary>
    public class BLLPoetryImage : BLLBase<ImageInfo>
    {
        private string connectionString;

        /// <summary>
        ///  图片信息数据操作类
        /// </summary>
        public BLLPoetryImage(string connectionString) : base("Image")
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="model"></param>
        public override void Add(ImageInfo model)
        {
            base.Add(model);
        }

        public override void Delete(List<long> ids)
        {
            base.Delete(ids);
        }

        public override void Update(ImageInfo model)
        {
            base.Update(model);
        }
        /// <summary>
        /// 根据场景类型查询匹配的诗词
        /// </summary>
        /// <param name="kind"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public string FindWorksByCatogery(string kind, string category)
        {
            // Remains empty when no row matches or the query fails, so an empty result does not
            // tell the two cases apart.
            string worksIds = string.Empty;
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Both filters are contains matches, so kind "a" and category "b" become
                        // "%a%" and "%b%"; a null argument turns into "%%" and matches any
                        // non-null value.
                        cmd.CommandText = string.Format("Select * from {0} WHERE {1} Like @{1} AND {2} Like @{2}", TableName, "Kind", "Category");
                        cmd.Parameters.AddWithValue("Kind", "%" + kind + "%");
                        cmd.Parameters.AddWithValue("Category", "%" + category + "%");
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                        {
                            DataTable table = new DataTable();
                            da.Fill(table);
                            // Only the first row the query returns is used; any further matches
                            // are ignored.
                            if (table.Rows.Count > 0)
                            {
                                // Carriage returns and line feeds are removed from the WorkID
                                // text, so an id list stored over several lines comes back as a
                                // single line.
                                worksIds += table.Rows[0]["WorkID"].ToString().Replace("\r","").Replace("\n","");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return worksIds;
        }

    }
}
