/*
 * Maps a model type T to one SQLite table by reflection, where each public instance property
 * stands for a column of the same name. Every method opens its own connection through
 * EvlaTo.GetSQLiteConnection, so EvlaTo.SetConnectionString has to run first, and the using blocks
 * dispose that connection before the method returns. Writes build column and parameter lists from
 * the properties and leave out those marked SQLiteIgnore. Add also leaves out localId, Update keys
 * rows on localId, and UpdateById keys them on id. Reads fill a DataTable and copy each row back
 * into a new T, skipping columns the result lacks and DBNull cells.
 */
using Com.Zenvelin.SQLite.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Com.Zenvelin.SQLite.Bll
{
    public class BLLBase<T> where T : ModelBase, new()
    {
        /// <summary>
        /// Logger named after the runtime type, so a subclass logs under its own class name. Only
        /// the two internal Execute helpers use it.
        /// </summary>
        internal readonly ILog Log;

        /// <summary>
        /// 表名
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="tableName">表名</param>
        public BLLBase(string tableName = null)
        {
            Log = LogManager.GetLogger(GetType().Name);
            // With no name given, the table is named after the model type, so new
            // BLLBase<UserInfo>() works on table UserInfo.
            TableName = tableName ?? typeof(T).Name;
        }

        /// <summary>
        /// 添加
        /// </summary>
        public virtual void Add(T model)
        {
            // If the connection can't be opened, GetSQLiteConnection logs the error and returns
            // null, and the CreateCommand call below then throws NullReferenceException. The same
            // holds for every method here.
            using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    var keyStr = new StringBuilder();
                    var paramStr = new StringBuilder();
                    //每一个PropertyInfo对应一个表的字段,以及值
                    PropertyInfo[] pros = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    foreach (PropertyInfo pro in pros)
                    {
                        #region 添加数据
                        // Properties marked SQLiteIgnore, such as CloudFileModel.FileAddress, get
                        // no column in the insert.
                        if (pro.CustomAttributes.Any(x => x.AttributeType == typeof(SQLiteIgnoreAttribute)))
                        {
                            continue;
                        }
                        // The comparison ignores case, so ModelBase's LocalId property is not
                        // written and the column gets whatever the table schema supplies.
                        if (string.Compare(pro.Name, "localId", true) == 0)
                        {
                            continue;
                        }

                        // The column list and the placeholder list grow in step, so the i-th
                        // column always pairs with the i-th @name. A comma goes in only before the
                        // second and later entries.
                        if (keyStr.Length > 0)
                            keyStr.Append(",");
                        keyStr.Append(pro.Name);

                        if (paramStr.Length > 0)
                            paramStr.Append(",");
                        paramStr.Append($"@{pro.Name}");

                        // Each value is read from model by reflection and bound under the
                        // property's name, so the SQL text never holds the value itself.
                        cmd.Parameters.AddWithValue(pro.Name, pro.GetValue(model));
                        #endregion
                    }


                    var sql = new StringBuilder();
                    // For a model with Id and Name (LocalId skipped) this gives Insert Into
                    // UserInfo(Id,Name) VALUES(@Id,@Name). Column order follows GetProperties.
                    sql.Append(string.Format("Insert Into {0}({1}) VALUES({2})", TableName, keyStr, paramStr ));
                    cmd.CommandText = sql.ToString();
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        public virtual void Update(T model)
        {
            using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    var sb = new StringBuilder();
                    //每一个PropertyInfo对应一个表的字段,以及值
                    foreach (PropertyInfo pro in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    {
                        #region 添加数据

                        if (pro.CustomAttributes.Any(x => x.AttributeType == typeof(SQLiteIgnoreAttribute)))
                        {
                            continue;
                        }
                        // This comparison is case-sensitive, unlike the one in Add. The property
                        // is spelled LocalId, so it is not skipped, and LocalId=@LocalId stays in
                        // the SET list, writing back the same value the WHERE clause matches.
                        if (string.Compare(pro.Name, "localId", StringComparison.CurrentCulture) == 0)
                        {
                            continue;
                        }

                        if (sb.Length > 0)
                            sb.Append(",");
                        sb.Append($"{pro.Name}=@{pro.Name}");
                        cmd.Parameters.AddWithValue(pro.Name, pro.GetValue(model));

                        #endregion
                    }
                    var sql = new StringBuilder();
                    // The key is formatted straight into the text, so LocalId 5 gives WHERE
                    // localId=5. An unset LocalId is 0 and matches only a row whose localId is 0.
                    sql.Append(string.Format("UPDATE {0} SET {1} WHERE localId={2}", TableName, sb, model.LocalId));
                    cmd.CommandText = sql.ToString();
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 带参数的更新，不更新ID
        /// </summary>
        public virtual void UpdateById(T model)
        {
            using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    var sb = new StringBuilder();
                    //每一个PropertyInfo对应一个表的字段,以及值
                    foreach (PropertyInfo pro in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    {
                        #region 添加数据

                        if (pro.CustomAttributes.Any(x => x.AttributeType == typeof(SQLiteIgnoreAttribute)))
                        {
                            continue;
                        }
                        // The comparison is case-sensitive and the inherited property is spelled
                        // Id, so it is not skipped. Id=@Id stays in the SET list and rewrites the
                        // key with its own value.
                        if (string.Compare(pro.Name, "id", StringComparison.CurrentCulture) == 0)
                        {
                            continue;
                        }

                        if (sb.Length > 0)
                            sb.Append(",");
                        sb.Append($"{pro.Name}=@{pro.Name}");
                        cmd.Parameters.AddWithValue(pro.Name, pro.GetValue(model));

                        #endregion
                    }
                    var sql = new StringBuilder();
                    // Rows are chosen by the model's Id, formatted into the text as WHERE id=42,
                    // for example. When no row has that id, nothing changes and no error is
                    // raised, because the affected count is not checked.
                    sql.Append(string.Format("UPDATE {0} SET {1} WHERE id={2}", TableName, sb, model.Id));
                    cmd.CommandText = sql.ToString();
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 删除制定字段对应的值
        /// </summary>
        /// <param name="fieldName">Id</param>
        /// <param name="value">查询条件item</param>
        public virtual void Delete(string fieldName, object value)
        {
            // A blank field name returns before any connection is opened.
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                return;
            }

            using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // fieldName is used as both the column name and the parameter name, so it must
                    // name a column of the table. Delete("UserId", 7) runs Delete From <table>
                    // WHERE UserId=@UserId with 7 bound.
                    string sql = string.Format("Delete From {0} WHERE {1}=@{1}", TableName, fieldName);
                    cmd.CommandText = sql;
                    cmd.Parameters.AddWithValue(fieldName, value);
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 删除对象Id在参数列表的对象
        /// </summary>
        /// <param name="ids">Id集合</param>
        public virtual void Delete(params long[] ids)
        {
            // Null or empty input returns before any connection opens, so Delete() with no
            // arguments does nothing.
            if (ids == null || ids.Length == 0)
            {
                return;
            }

            using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // The ids are joined into literal text, so {3, 7} gives WHERE id in (3,7).
                    // Because they are longs, the list holds only digits, minus signs and commas,
                    // and a repeated id matches its row once.
                    string sql = string.Format("Delete From {0} WHERE id in ({1})", TableName, string.Join(",", ids));
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 删除对象Id在参数列表的对象
        /// </summary>
        /// <param name="ids">Id集合</param>
        public virtual void Delete(List<long> ids)
        {
            // Behaves like the params overload, taking a list; null or empty input also returns
            // without touching the file.
            if (ids == null || ids.Count == 0)
            {
                return;
            }

            using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    string sql = string.Format("Delete From {0} WHERE id in ({1})", TableName, string.Join(",", ids));
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 查询所有记录
        /// </summary>
        public virtual List<T> All()
        {
            // Loads the whole table into memory, one T per row. An empty table gives an empty
            // list, never null.
            var modelList = new List<T>();
            using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "Select * from " + TableName;
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                    {
                        //创建临时表,用于存放查询到的记录
                        DataTable table = new DataTable();
                        adapter.Fill(table);

                        //遍历表的记录,逐一读取
                        foreach (DataRow row in table.Rows)
                        {
                            //遍历记录的每一列,将其转换为对象模型的属性
                            T model = new T();
                            //每一个PropertyInfo对应一个表的字段,以及值
                            foreach (PropertyInfo pro in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
                            {                                
                                // Ignored properties keep their default even when the table has a
                                // column of that name.
                                if (pro.CustomAttributes.Any(x => x.AttributeType == typeof(SQLiteIgnoreAttribute)))
                                {
                                    continue;
                                }

                                object value = null;
                                try
                                {
                                    // The DataRow indexer throws ArgumentException for a column
                                    // the result lacks. That property then keeps its default and
                                    // the read goes on.
                                    value = row[pro.Name];
                                }
                                catch (ArgumentException)
                                {
                                    continue;
                                }
                              
                                // A DBNull cell leaves the property at its default, such as null
                                // for a string or 0 for a long.
                                if (DBNull.Value != value)
                                {
                                    if (pro.PropertyType.IsEnum)
                                    {
                                        // Enums are rebuilt from their stored number, so a cell
                                        // holding 1 becomes the enum member whose value is 1, as
                                        // for CloudFileModel.HasSync.
                                        pro.SetValue(model, Enum.ToObject(pro.PropertyType, value));
                                    }
                                    else
                                    {
                                        // Other values go through Convert.ChangeType to the
                                        // property type, or to T for a Nullable<T>. An integer
                                        // cell read as Int64 5 becomes Int32 5 for LocalId, and 0
                                        // or 1 becomes false or true for a bool. A value
                                        // ChangeType can't convert throws and ends the whole read.
                                        pro.SetValue(model, Convert.ChangeType(value, Nullable.GetUnderlyingType(pro.PropertyType) ?? pro.PropertyType), null);
                                    }
                                }
                            }
                            modelList.Add(model);
                        }
                    }
                }
                conn.Close();
            }
            return modelList;
        }

        /// <summary>
        /// 查找不为空的记录
        /// </summary>
        ///  <param name="fieldName">要查询的字段</param>
        ///  <param name="fieldValue">要查询的字段的值</param>
        public virtual List<T> FindAll(string fieldName, object fieldValue)
        {
            // Returns every row whose fieldName column equals fieldValue, or an empty list. Unlike
            // All, it does not check SQLiteIgnore, so marked properties are also filled when the
            // result has a matching column.
            var modelList = new List<T>();
            using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // As in Delete, fieldName serves as both the column name and the parameter
                    // name.
                    cmd.CommandText = string.Format("Select * from {0} WHERE {1}=@{1}", TableName, fieldName);
                    cmd.Parameters.AddWithValue(fieldName, fieldValue);

                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                    {
                        //创建临时表,用于存放查询到的记录
                        DataTable table = new DataTable();
                        adapter.Fill(table);

                        //遍历表的记录,逐一读取
                        foreach (DataRow row in table.Rows)
                        {
                            //遍历记录的每一列,将其转换为对象模型的属性
                            T model = new T();
                            //每一个PropertyInfo对应一个表的字段,以及值
                            foreach (PropertyInfo pro in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
                            {
                                object value;
                                try
                                {
                                    value = row[pro.Name];
                                }
                                catch (ArgumentException)
                                {
                                    continue;
                                }
                                // A null cell is treated like DBNull and leaves the property at
                                // its default.
                                if (value != null && DBNull.Value != value)
                                {
                                    if (pro.PropertyType.IsEnum)
                                    {
                                        pro.SetValue(model, Enum.ToObject(pro.PropertyType, value));
                                    }
                                    else
                                    {
                                        pro.SetValue(model, Convert.ChangeType(value, Nullable.GetUnderlyingType(pro.PropertyType) ?? pro.PropertyType), null);
                                    }
                                }
                            }
                            modelList.Add(model);
                        }
                    }
                }
                conn.Close();
            }
            return modelList;
        }

        /// <summary>
        /// 查询第一条符合该条件的记录
        /// </summary>
        /// <param name="field">要查询的字段</param>
        /// <param name="fieldValue">要查询的字段的值</param>
        public virtual T Find<TV>(string field, TV fieldValue)
        {
            // Builds a T from the first row where field equals fieldValue, or returns null when no
            // row matches. There is no ORDER BY, so SQLite decides which matching row comes first.
            // Like FindAll, it also fills SQLiteIgnore properties when a column matches.
            using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = string.Format("Select * from {0} WHERE {1}=@{1}", TableName, field);
                    cmd.Parameters.AddWithValue(field, fieldValue);

                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                    {
                        //创建临时表,用于存放查询到的记录
                        DataTable table = new DataTable();
                        adapter.Fill(table);
                        if (table.Rows.Count > 0)
                        {
                            //遍历表的记录,逐一读取
                            DataRow row = table.Rows[0];
                            //遍历记录的每一列,将其转换为对象模型的属性
                            T model = new T();
                            //每一个PropertyInfo对应一个表的字段,以及值
                            foreach (PropertyInfo pro in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
                            {
                                object value;
                                try
                                {
                                    value = row[pro.Name];
                                }
                                catch (ArgumentException)
                                {
                                    continue;
                                }
                                if (DBNull.Value != value)
                                {
                                    if (pro.PropertyType.IsEnum)
                                    {
                                        pro.SetValue(model, Enum.ToObject(pro.PropertyType, value));
                                    }
                                    else
                                    {
                                        pro.SetValue(model, Convert.ChangeType(value, Nullable.GetUnderlyingType(pro.PropertyType) ?? pro.PropertyType), null);
                                    }
                                }
                            }
                            // Returning here leaves the using blocks, which dispose the command
                            // and the connection. The Close below runs only when no row matched.
                            return model;
                        }
                    }
                }
                conn.Close();
            }
            return null;
        }

        /// <summary>
        /// 执行语句  Update,delete,Insert
        /// </summary>
        /// <param name="cmd">命令</param>
        /// <param name="sql">sql语句</param>
        internal int ExecuteNonQuery(SQLiteCommand cmd, string sql)
        {
            // Runs sql on a command and connection the caller owns, and returns the number of rows
            // affected. Zero affected rows is logged at Info. Any exception is logged and turned
            // into -2 instead of being thrown, so callers check the result rather than catch.
            try
            {
                cmd.CommandText = sql;
                int i = cmd.ExecuteNonQuery();
                if (i < 1)
                {
                    // The format string puts the SQL first and the count after it.
                    Log.Info(String.Format("ExecuteNonQuery Error:{1},{0}", i, sql));
                }
                return i;
            }
            catch (Exception ex)
            {
                Log.Error("ExecuteNonQuery:" + sql, ex);
                return -2;
            }
        }

        /// <summary>
        /// Runs an insert-style statement and returns the new rowid. It returns -1 when no row was
        /// affected and -2 on any exception.
        /// </summary>
        internal int ExecuteScalar(SQLiteCommand cmd, string sql)
        {
            try
            {
                cmd.CommandText = sql;
                int i = cmd.ExecuteNonQuery();
                if (i < 1)
                {
                   Log.Info(String.Format("ExecuteScalar Error:{1},{0}", i, sql));
                   return -1;
                }
                // last_insert_rowid() is kept per connection, so it must run on this same
                // command's connection. The FROM clause yields that value once per row of the
                // table, and ExecuteScalar takes the first.
                cmd.CommandText = $"select last_insert_rowid() from {TableName}";
                object o = cmd.ExecuteScalar();
                // Prefixing "0" turns a null result into 0 and leaves a number intact: 42 gives
                // "042" and then 42. A rowid above int.MaxValue makes int.Parse throw, and the
                // catch turns that into -2.
                return int.Parse("0" + o);
            }
            catch (Exception ex)
            {
                Log.Error("ExecuteNonQuery:" + sql, ex);
                return -2;
            }
        }
    }
}
