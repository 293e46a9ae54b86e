/*
 * Keeps an in-memory list of the logged-in user's MQTT message rows and writes changes to the
 * SQLite table named MqttMsg in the background. Add puts a model in the list at once and queues an
 * operation. A loop passed to BasicUtil.SetThreads wakes when signalled, or after 10 seconds, and
 * flushes the queue in one transaction. It builds INSERT, UPDATE and DELETE statements by
 * reflection over the model's public properties. Reads are answered from the list, not the
 * database. UpdateLoginUser must run first, because it loads the list that the other cached
 * members lock on.
 */
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Com.Zenvelin.SQLite.Bll
{
    public class BLLMqttMsg : BLLBase<MqttMsgModel>
    {
        /// <summary>
        /// Pending writes in arrival order, consumed from the front by RefleshCatch. It is null
        /// when caching is off, and setting it to null ends the flush loop.
        /// </summary>
        private List<Operators> sqliteOperate;

        /// <summary>
        /// Cached rows belonging to the login user, and also the lock object for the queue and
        /// cache. It stays null until UpdateLoginUser runs, so locking members throw before that.
        /// </summary>
        private List<MqttMsgModel> sqliteCatch;

        /// <summary>
        /// Wakes the flush loop early. Every write path calls Set so changes reach the database
        /// without waiting out the 10 second timeout.
        /// </summary>
        private AutoResetEvent autoreflesh = new AutoResetEvent(false);

        private readonly bool hasCatch = true;

        /// <summary>
        /// Stays -1 until UpdateLoginUser finds a logged-in user. It is stored into each added
        /// model's UserId as text, for example 7 becomes "7".
        /// </summary>
        private long loginUserId = -1;

        public BLLMqttMsg(bool hasCatch = true) : base("MqttMsg")
        {
            this.hasCatch = hasCatch;
            if (hasCatch)
            {
                this.sqliteOperate = new List<Operators>();

                // The flush loop is started only in caching mode. Without the cache, the queue is
                // never created.
                BasicUtil.SetThreads(RefleshThread, null);
            }
        }

        ~BLLMqttMsg()
        {
            // Nulling the queue makes the while condition in RefleshThread false, and Set wakes
            // the loop so it can see that and exit.
            this.sqliteOperate = null;
            this.autoreflesh.Set();
        }

        public void UpdateLoginUser(string userId = "")
        {
            // Resolves the user id first, so the cache filter below compares against the new
            // value.
            loginUserId = GetLoginUser(userId);
            if (hasCatch)
            {
                // Pending operations from the previous session are dropped rather than flushed,
                // and the cache is reloaded with only the rows whose UserId text equals the new
                // id.
                sqliteOperate.Clear();
                this.sqliteCatch = base.All().FindAll(x => x.UserId == loginUserId.ToString());
            }
        }

        public void DeleteAllByUserID(string userID)
        {
            lock (sqliteCatch)
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
                {
                    using (SQLiteCommand query = conn.CreateCommand())
                    {
                        string sql = string.Format("Delete From {0} where UserId =@UserId", TableName);
                        query.CommandText = sql;
                        query.Parameters.AddWithValue("@UserId", userID);
                        query.ExecuteNonQuery();
                    }
                    conn.Close();
                }
                // Removes queued operations for that user, skipping null entries, so the flush
                // loop cannot re-insert rows just deleted. The whole cache is cleared because it
                // only ever holds the login user's rows.
                this.sqliteOperate.RemoveAll(x => x != null && x.Value.UserId == userID);
                this.sqliteCatch.Clear();
                this.autoreflesh.Set();
            }
        }
        public void ClearData()
        {
            lock (sqliteCatch)
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
                {
                    using (SQLiteCommand query = conn.CreateCommand())
                    {
                        // Deletes every row in the table for all users, then empties both the
                        // queue and the cache so nothing pending is written back.
                        string sql = string.Format("Delete From {0}", TableName);
                        query.CommandText = sql;
                        query.ExecuteNonQuery();
                    }
                    conn.Close();
                }
                this.sqliteOperate.Clear();
                this.sqliteCatch.Clear();
                this.autoreflesh.Set();
            }
        }

        public override List<MqttMsgModel> All()
        {
            // Returns the cache list itself, so callers see later adds and removals made under the
            // lock.
            return sqliteCatch;
        }
        public override void Add(MqttMsgModel model)
        {
            if (model == null)
            {
                string stackTrace = new System.Diagnostics.StackTrace().ToString();
                Log.ErrorFormat("Add MqttMsgModel Is Null:{0}", stackTrace);
                throw new NullReferenceException("Add MqttMsgModel Is Null");
            }
            lock (sqliteCatch)
            {
                // The model is stamped with the current login user before queueing. It enters the
                // cache immediately, but its LocalId is only filled in once the background flush
                // runs the insert.
                model.UserId = loginUserId.ToString();
                sqliteOperate.Add(new Operators((int)OperatStatus.Add, model));
                this.sqliteCatch.Add(model);

                this.autoreflesh.Set();
            }
        }
        public override void Delete(List<long> ids)
        {
            lock (sqliteCatch)
            {
                // The base class delete runs directly rather than through the queue. The cached
                // entries whose Id is in ids are then dropped.
                base.Delete(ids);
                this.sqliteCatch.RemoveAll(x => ids.Contains(x.Id));
                this.autoreflesh.Set();
            }
        }
        public override List<MqttMsgModel> FindAll(string fieldName, object fieldValue)
        {
            lock (sqliteCatch)
            {
                // Looks the name up as a property first, then as a field, public or not. It
                // returns null when neither exists, and an empty list when nothing matches.
                PropertyInfo property = typeof(MqttMsgModel).GetProperty(fieldName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                if (property != null)
                {
                    Type type = property.PropertyType;
                    // Converts fieldValue to the member's type so that Equals compares like with
                    // like, for example the string "12" becomes 12L for a long member. A null
                    // fieldValue aimed at a reference-typed member converts to null and is
                    // rejected with ArgumentException.
                    object changeObj = Convert.ChangeType(fieldValue, type);
                    if (changeObj == null)
                    {
                        throw new ArgumentException("参数类型不一致");
                    }

                    return this.sqliteCatch.FindAll(x => changeObj.Equals(property.GetValue(x)));
                }
                else
                {
                    FieldInfo fieldInfo = typeof(MqttMsgModel).GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                    if (fieldInfo != null)
                    {
                        Type type = fieldInfo.FieldType;
                        object changeObj = Convert.ChangeType(fieldValue, type);
                        if (changeObj == null)
                        {
                            throw new ArgumentException("参数类型不一致");
                        }

                        return this.sqliteCatch.FindAll(x => changeObj.Equals(fieldInfo.GetValue(x)));
                    }
                }
                return null;
            }
        }
        public override MqttMsgModel Find<TV>(string	field, TV fieldValue)
        {
            lock (sqliteCatch)
            {
                // Same member lookup and conversion as FindAll, but it returns only the first
                // match from the cache. It returns null when there is no match or when the name is
                // unknown.
                PropertyInfo property = typeof(MqttMsgModel).GetProperty(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                if (property != null)
                {
                    Type type = property.PropertyType;
                    object changeObj = Convert.ChangeType(fieldValue, type);
                    if (changeObj == null)
                    {
                        throw new ArgumentException("参数类型不一致");
                    }

                    return this.sqliteCatch.FirstOrDefault(x => changeObj.Equals(property.GetValue(x)));
                }
                else
                {
                    FieldInfo fieldInfo = typeof(MqttMsgModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                    if (fieldInfo != null)
                    {
                        Type type = fieldInfo.FieldType;
                        object changeObj = Convert.ChangeType(fieldValue, type);
                        if (changeObj == null)
                        {
                            throw new ArgumentException("参数类型不一致");
                        }
                        return this.sqliteCatch.FirstOrDefault(x => changeObj.Equals(fieldInfo.GetValue(x)));
                    }
                }
            }
            return null;
        }

        public MqttMsgModel FindModel(string msgID)
        {
            lock (sqliteCatch)
            {
                return this.sqliteCatch.FirstOrDefault(s => s.MessageId == msgID);
            }
        }

        private void RefleshThread()
        {
            // Runs until the finalizer nulls the queue. Each pass flushes only when something is
            // queued, then sleeps until signalled or 10000 ms have passed.
            while (this.sqliteOperate != null)
            {
                if (this.sqliteOperate.Count > 0)
                {
                    RefleshCatch();
                }
                autoreflesh.WaitOne(10000);
            }
        }

        /// <summary>
        /// Writes every queued operation inside one transaction. Items leave the queue only after
        /// the pass commits. A failure rolls back everything written in this pass.
        /// </summary>
        private void RefleshCatch()
        {
            using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
            {
                // The cache lock is held for the whole pass, so Add, Delete and the finders block
                // while the transaction runs.
                lock (sqliteCatch)
                using (SQLiteCommand query = conn.CreateCommand())
                {
                    var tran = conn.BeginTransaction();
                    Operators item = null;
                    int done = 0;
                    try
                    {
                        while (done < sqliteOperate.Count)
                        {
                            // Items are read by index rather than removed one by one, so a
                            // rollback leaves the queue exactly as it was.
                            item = sqliteOperate[done];

                            if (item == null)
                            {
                                // Null entries are logged and counted in done, so they are removed
                                // with the batch after a commit.
                                Log.Info("oprator is Null");
                                done++;
                                continue;
                            }
                            switch (item.Key)
                            {
                                case (int)OperatStatus.Add:
                                    // Whatever ExecuteScalar returns for the insert is written
                                    // back into the cached model's LocalId. Later updates and
                                    // deletes use that value in their WHERE clauses.
                                    item.Value.LocalId = ExecuteScalar(query, GetAddString(query, item.Value));
                                    break;
                                case (int)OperatStatus.Delete:
                                    ExecuteNonQuery(query, GetDeleteString(item.Value));
                                    break;
                                case (int)OperatStatus.Update:
                                    ExecuteNonQuery(query, GetUpdateString(query, item.Value));
                                    break;
                                case (int)OperatStatus.DeleteFlag:
                                    // A flag delete is written as a full row update, so the row
                                    // stays in the table. DeleteEntity, below, removes it.
                                    ExecuteNonQuery(query, GetUpdateString(query, item.Value));
                                    break;
                                case (int)OperatStatus.DeleteEntity:
                                    ExecuteNonQuery(query, GetDeleteString(item.Value));
                                    break;
                            }
                            done++;
                        }

                        tran.Commit();
                        sqliteOperate.RemoveRange(0, done);
                    }
                    catch (NullReferenceException ex)
                    {
                        // On a NullReferenceException only the item being processed is dropped;
                        // the rest stay queued for the next pass. For example, with three queued
                        // items and item 1 failing, items 0 and 2 are retried. Any other exception
                        // removes nothing, so the whole batch is retried.
                        tran.Rollback();
                        Log.Error(item);
                        Log.Error("RefleshCatch NullReferenceException:", ex);
                        sqliteOperate.Remove(item);
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        Log.Error("RefleshCatch:", ex);
                        Log.Error(item);
                    }
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Pairs an OperatStatus value, stored as an int, with the model it applies to.
        /// RefleshCatch switches on Key to choose the statement.
        /// </summary>
        private class Operators
        {
            private int key;
            private MqttMsgModel value;
            public int Key
            {
                get { return key; }
                private set { key = value; }
            }
            public MqttMsgModel Value
            {
                get { return value; }
                private set { this.value = value; }
            }

            public Operators(int key, MqttMsgModel value)
            {
                Key = key;
                Value = value;
            }

            public override string ToString()
            {
                return string.Format("[{0}-{1}]", key, Value);
            }
        }

        private string GetUpdateString(SQLiteCommand cmd, MqttMsgModel model)
        {
            StringBuilder sb = new StringBuilder();
            // Every public instance property becomes "Name=@Name" and a parameter, except those
            // marked SQLiteIgnore and LocalId (matched case-insensitively). For example, a model
            // mapping Id, UserId and MessageId with LocalId 5 and Id 12 gives "UPDATE MqttMsg SET
            // Id=@Id,UserId=@UserId,MessageId=@MessageId WHERE localId=5 or id = 12".
            PropertyInfo[] properties = typeof(MqttMsgModel).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo property in properties)
            {
                if (property.CustomAttributes.Any(x => x.AttributeType == typeof(SQLiteIgnoreAttribute)))
                {
                    continue;
                }
                if (string.Compare(property.Name, "localId", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    continue;
                }
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.Append(string.Format("{0}=@{0}", property.Name));
                if (property.PropertyType.IsEnum)
                {
                    // Enum properties are stored as their int value.
                    cmd.Parameters.AddWithValue(property.Name, (int)property.GetValue(model));
                }
                else
                {
                    cmd.Parameters.AddWithValue(property.Name, property.GetValue(model));
                }
            }
            StringBuilder updateSb = new StringBuilder();
            updateSb.Append(string.Format(@"UPDATE {0} SET {1} WHERE localId={2} or id = {3}", TableName, sb, model.LocalId, model.Id));
            return updateSb.ToString();
        }
        private string GetAddString(SQLiteCommand cmd, MqttMsgModel model)
        {
            StringBuilder sbColumn = new StringBuilder();
            StringBuilder sbValue = new StringBuilder();
            PropertyInfo[] properties = typeof(MqttMsgModel).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo property in properties)
            {
                if (property.CustomAttributes.Any(x => x.AttributeType == typeof(SQLiteIgnoreAttribute)))
                {
                    continue;
                }
                // LocalId is left out of the column list, so the database supplies it. It is read
                // back through ExecuteScalar in RefleshCatch.
                if (string.Compare(property.Name, "localId", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    continue;
                }
                if (sbColumn.Length > 0)
                {
                    sbColumn.Append(",");
                }
                sbColumn.Append(property.Name);
                if (sbValue.Length > 0)
                {
                    sbValue.Append(",");
                }
                sbValue.Append("@" + property.Name);
                if (property.PropertyType.IsEnum)
                {
                    cmd.Parameters.AddWithValue(property.Name, (int)property.GetValue(model));
                }
                else
                {
                    cmd.Parameters.AddWithValue(property.Name, property.GetValue(model));
                }
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("Insert Into {0}({1}) VALUES({2})", TableName, sbColumn, sbValue));
            return sb.ToString();
        }
        private string GetDeleteString(MqttMsgModel model)
        {
            // Format slots are out of order: {1} is LocalId, {2} is the login user and {3} is Id.
            // For example, LocalId 5, user 7 and Id 12 give "WHERE localId = 5 or id = 12 and
            // userid = 7". Because AND binds tighter than OR, the userid test applies to the id
            // comparison.
            return string.Format("Delete From {0} WHERE localId = {1} or id = {3} and userid = {2}", TableName, model.LocalId, this.loginUserId, model.Id);
        }
        private long GetLoginUser(string userId = "")
        {
            using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection())
            {
                using (SQLiteCommand query = conn.CreateCommand())
                {
                    try
                    {
                        // With no userId, ExecuteScalar returns the ID of the first UserInfo row
                        // with a non-empty loginTime. With a userId, it returns that user's ID
                        // only if the user has a loginTime.
                        if (string.IsNullOrEmpty(userId))
                        {
                            query.CommandText = "SELECT ID FROM UserInfo WHERE loginTime IS NOT NULL and loginTime <> ''";
                        }
                        else
                        {
                            query.CommandText = "SELECT ID FROM UserInfo WHERE loginTime IS NOT NULL and loginTime <> '' and Id =@Id";
                            query.Parameters.AddWithValue("@Id", userId);
                        }
                        var result = query.ExecuteScalar();
                        if (result != null && result != DBNull.Value)
                        {
                            // The value is parsed from its text form. No row, a NULL value or any
                            // exception, which is printed to the console, ends in the -1 result
                            // below.
                            return long.Parse(result.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
                conn.Close();
            }
            return -1;
        }
    }
}
