/*
 * Reads the table that links a stage and grade to works, mapping rows to PoetryGradeWorksRange or
 * joining their Works values into one string. Add, Delete and Update forward unchanged to BLLBase.
 * Find matches one column exactly and returns the last matching row, while getWorks filters by
 * Stage and optionally by a Grade prefix. Both lookups obtain a new connection per call from the
 * stored connection string, and any exception is logged and replaced by the result gathered so
 * far.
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
    /// 等级范围作品数据操作类
    /// </summary>
    public class BLLPoetryGradeWorksRange : BLLBase<PoetryGradeWorksRange>
    {
        /// <summary>
        /// Only used to obtain a fresh connection inside each lookup; nothing else is cached on the
        /// instance.
        /// </summary>
        private string connectionString;

        /// <summary>
        ///  等级范围作品数据操作类
        /// </summary>
        public BLLPoetryGradeWorksRange(string connectionString) : base("GradeWorksRange")
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="model"></param>
        public override void Add(PoetryGradeWorksRange model)
        {
            base.Add(model);
        }

        public override void Delete(List<long> ids)
        {
            base.Delete(ids);
        }

        public override void Update(PoetryGradeWorksRange model)
        {
            base.Update(model);
        }

        /// <summary>
        /// Same behaviour as the other exact-match lookups: quoted column name, parameterised
        /// value, last matching row wins, null on no match or an early failure.
        /// </summary>
        public override PoetryGradeWorksRange Find<TV>(string field, TV fieldValue)
        {
            PoetryGradeWorksRange model = null;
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
                                model = new PoetryGradeWorksRange();
                                // Id is parsed from text, so a missing or non-numeric Id throws
                                // and is caught below.
                                model.Id = Convert.ToInt32(item["Id"].ToString());
                                model.Stage = item["Stage"].ToString();
                                model.Grade = item["Grade"].ToString();
                                model.Works = item["Works"].ToString();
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
            return model;
        }

        /// <summary>
        /// Concatenates the Works text of every row with the given Stage, and with a Grade starting
        /// with grade when grade is non-empty; the result is an empty string on no match or an
        /// early failure.
        /// </summary>
        public string getWorks(string stage, string grade)
        {
            string works = "";
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        var cmdText = "Select * from {0} WHERE {1}=@{1}";
                        // The Grade condition is appended only for a non-empty grade, so a null or
                        // empty grade returns every row for the stage; the same test guards the
                        // parameter further down so the SQL and its parameters stay in step.
                        if (grade != null && grade.Length > 0) cmdText += " AND {2} LIKE @{2}";
                        cmd.CommandText = string.Format(cmdText, TableName, "Stage", "Grade");
                        cmd.Parameters.AddWithValue("Stage", stage);
                        // Grade matching is by prefix: grade "3" becomes "3%" and matches "3" as
                        // well as "3A" or "30".
                        if (grade != null && grade.Length > 0) cmd.Parameters.AddWithValue("Grade", grade + "%");
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                        {
                            DataTable table = new DataTable();
                            da.Fill(table);
                            foreach (DataRow item in table.Rows)
                            {
                                // Each row's text is followed by a comma, so rows "1,2" and "5"
                                // give "1,2,5," with a trailing comma.
                                works += item["Works"].ToString() + ",";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return works;
        }
    }
}
