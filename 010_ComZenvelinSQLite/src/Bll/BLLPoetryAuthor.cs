/*
 * Looks up rows in the author table of a SQLite database and maps them to PoetryAuthor objects,
 * either by exact match on any named column or by a partial match on Name. Add, Delete and Update
 * only forward to BLLBase, while the three lookup methods each build their own command, fill a
 * DataTable through SQLiteDataAdapter and copy the same eight columns into a new model per row. No
 * state is shared between calls apart from the connection string; each call gets its own
 * connection and disposes it. Exceptions never escape: they are passed to Log.Error and the caller
 * gets whatever result had been built so far.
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
    /// 词人数据操作类
    /// </summary>
    public class BLLPoetryAuthor : BLLBase<PoetryAuthor>
    {
        /// <summary>
        /// Passed to EvlaTo.GetSQLiteConnection at the start of every lookup; a separate connection
        /// is obtained per call and disposed by its using block.
        /// </summary>
        private string connectionString;

        /// <summary>
        ///  词人数据操作类
        /// </summary>
        public BLLPoetryAuthor(string connectionString) : base("Author")
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="model"></param>
        public override void Add(PoetryAuthor model)
        {
            base.Add(model);
        }

        public override void Delete(List<long> ids)
        {
            base.Delete(ids);
        }

        public override void Update(PoetryAuthor model)
        {
            base.Update(model);
        }

        /// <summary>
        /// Yields null when no row matches or when an exception is thrown before the first row is
        /// mapped; when several rows match, each one overwrites model in turn, so the last row the
        /// query returns is the one handed back.
        /// </summary>
        public override PoetryAuthor Find<TV>(string field, TV fieldValue)
        {
            PoetryAuthor model = null;
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // The column name is written into the SQL as a double-quoted identifier
                        // with any embedded quote doubled, so a field of a"b becomes "a""b"; only
                        // the value goes through a parameter, and TableName comes from BLLBase.
                        cmd.CommandText = string.Format("Select * from {0} WHERE \"{1}\"=@fieldValue", TableName, field.Replace("\"", "\"\""));
                        // The value is bound with whatever type TV has, so comparing a number
                        // column with a string value follows SQLite's own comparison rules rather
                        // than any conversion here.
                        cmd.Parameters.AddWithValue("fieldValue", fieldValue);
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                        {
                            DataTable table = new DataTable();
                            da.Fill(table);
                            foreach (DataRow item in table.Rows)
                            {
                                model = new PoetryAuthor();
                                // Id is parsed from the text form of the id column, so an empty,
                                // non-numeric or out-of-Int32-range value throws and ends up in
                                // the catch below.
                                model.Id = Convert.ToInt32(item["id"].ToString());
                                model.Name = item["Name"].ToString();
                                // The Gender property is filled from the column named exactly as
                                // written here, not from a column called Gender.
                                model.Gender = item["性别"].ToString();
                                model.Introduce = item["Introduce"].ToString();
                                model.Dynasty = item["Dynasty"].ToString();
                                model.BirthYear = item["BirthYear"].ToString();
                                model.DeathYear = item["DeathYear"].ToString();
                                model.Wiki = item["Wiki"].ToString();
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so a caller receives the same null for a failed query as
                // for a query with no match.
                Log.Error(ex);
            }
            return model;
        }

        /// <summary>
        /// Runs the same exact-match query as Find but keeps every row, in the order the adapter
        /// returns them; an empty list means no match or a failure before the first row.
        /// </summary>
        public List<PoetryAuthor> FindList<TV>(string field, TV fieldValue)
        {
            List<PoetryAuthor> list = new List<PoetryAuthor>();
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = string.Format("Select * from {0} WHERE \"{1}\"=@fieldValue", TableName, field.Replace("\"", "\"\""));
                        cmd.Parameters.AddWithValue("fieldValue", fieldValue);
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                        {
                            DataTable table = new DataTable();
                            da.Fill(table);
                            foreach (DataRow item in table.Rows)
                            {
                                PoetryAuthor model = new PoetryAuthor();
                                model.Id = Convert.ToInt32(item["id"].ToString());
                                model.Name = item["Name"].ToString();
                                model.Gender = item["性别"].ToString();
                                model.Introduce = item["Introduce"].ToString();
                                model.Dynasty = item["Dynasty"].ToString();
                                model.BirthYear = item["BirthYear"].ToString();
                                model.DeathYear = item["DeathYear"].ToString();
                                model.Wiki = item["Wiki"].ToString();
                                list.Add(model);
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // The list returned after an exception still holds the rows mapped before the
                // failing one.
                Log.Error(ex);
            }
            return list;
        }

        /// <summary>
        /// Finds authors whose Name contains the keyword anywhere; a null keyword concatenates to
        /// "%%", which matches every row with a non-null Name.
        /// </summary>
        public List<PoetryAuthor> FindListByKeyword(string keyword)
        {
            List<PoetryAuthor> list = new List<PoetryAuthor>();
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = string.Format("Select * from {0} WHERE {1} like @{1}", TableName, "Name");
                        // For keyword "Su" the parameter becomes "%Su%"; a % or _ inside the
                        // keyword also acts as a LIKE wildcard because nothing is escaped.
                        cmd.Parameters.AddWithValue("Name", "%" + keyword + "%");
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                        {
                            DataTable table = new DataTable();
                            da.Fill(table);
                            foreach (DataRow item in table.Rows)
                            {
                                PoetryAuthor model = new PoetryAuthor();
                                model.Id = Convert.ToInt32(item["id"].ToString());
                                model.Name = item["Name"].ToString();
                                model.Gender = item["性别"].ToString();
                                model.Introduce = item["Introduce"].ToString();
                                model.Dynasty = item["Dynasty"].ToString();
                                model.BirthYear = item["BirthYear"].ToString();
                                model.DeathYear = item["DeathYear"].ToString();
                                model.Wiki = item["Wiki"].ToString();
                                list.Add(model);
                            }
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return list;
        }
    }
}
