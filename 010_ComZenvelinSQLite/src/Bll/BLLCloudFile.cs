/*
 * Keeps an in-memory list of cloud file records for one logged-in user and writes changes to the
 * SQLite CloudFile table in the background. Mutating methods change the cached list while locking
 * that list, append an Operators entry (an operation key plus the model) to a pending queue, and
 * signal an AutoResetEvent. In cached mode the constructor hands a worker loop to
 * BasicUtil.SetThreads; that loop wakes on the signal or every ten seconds and replays all queued
 * operations in one transaction. UpdateLoginUser has to run before the cache methods, because it
 * assigns the list that the locks and lookups use. Find, FindAll, FindModel and All read from that
 * list rather than from the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.SQLite.Bll
{
    /// <summary>
    /// The base is built with the table name "CloudFile", which is read back as TableName in every
    /// SQL statement generated below.
    /// </summary>
    public class BLLCloudFile : BLLBase<CloudFileModel>
    {
        /// <summary>
        /// Pending writes in call order. Mutators append entries, and RefleshCatch removes them
        /// only after their batch commits or when they fail with a NullReferenceException. Setting
        /// the field to null ends the worker loop.
        /// </summary>
        private List<Operators> sqliteOperate;
        /// <summary>
        /// Cached rows for the current user. This list is also the lock object for both the cache
        /// and the queue, and it stays null until UpdateLoginUser runs with caching enabled.
        /// </summary>
        private List<CloudFileModel> sqliteCatch;
        /// <summary>
        /// Starts unsignaled. Several Set calls made before the worker waits again collapse into
        /// one wake-up, which is enough because each pass drains the whole queue.
        /// </summary>
        private readonly AutoResetEvent autoreflesh = new AutoResetEvent(false);
        /// <summary>
        /// When false, no queue is created, no worker loop is handed off, and GetSyncActualPath
        /// queries the database directly.
        /// </summary>
        private readonly bool hasCatch = true;
        /// <summary>
        /// -1 means no logged-in user was found. This value is the userid filter in the generated
        /// DELETE and SELECT statements.
        /// </summary>
        private long loginUserId = -1;

        public BLLCloudFile(bool hasCatch = true) : base("CloudFile")
        {
            this.hasCatch = hasCatch;
            // Only cached mode builds the queue and hands RefleshThread to BasicUtil.SetThreads.
            if (hasCatch)
            {
                sqliteOperate = new List<Operators>();
                BasicUtil.SetThreads(RefleshThread);
            }
        }

        ~BLLCloudFile()
        {
            // A null queue makes the loop condition in RefleshThread false. The Set that follows
            // wakes the loop so it can see this without waiting out its timeout.
            sqliteOperate = null;
            autoreflesh.Set();
        }

        /// <summary>
        /// Finds the cached model by server Id, changes it in place, and queues an Update that
        /// holds the same reference. The later SQL therefore writes whatever values the model has
        /// at flush time, not the values it had at this call. Returns true even when no row
        /// matches.
        /// </summary>
        public bool UpdateSync(long id, HasSync hasSync)
        {
            lock (sqliteCatch)
            {
                var model =sqliteCatch.FirstOrDefault(x => x.Id == id);
                if (model != null)
                {
                    model.HasSync = hasSync;
                    sqliteOperate.Add(new Operators((int)OperatStatus.Update,model));
                    autoreflesh.Set();
                }
            }
            return true;
        }

        /// <summary>
        /// Same as the Id overload but keyed by ActualPath. With duplicate paths only the first
        /// cached match is changed.
        /// </summary>
        public bool UpdateSync(string actualPath, HasSync hasSync)
        {
            lock (sqliteCatch)
            {
                var model = sqliteCatch.FirstOrDefault(x => x.ActualPath == actualPath);
                if (model != null)
                {
                    model.HasSync = hasSync;
                    sqliteOperate.Add(new Operators((int)OperatStatus.Update, model));
                    autoreflesh.Set();
                }
            }
            return true;
        }

        /// <summary>
        /// Changes ActualPath on the first cached model with this server Id and queues an Update.
        /// Returns true whether or not a row matched.
        /// </summary>
        public bool UpdateActualPath(long id, string actualPath)
        {
            lock (sqliteCatch)
            {
                var model = sqliteCatch.FirstOrDefault(x => x.Id == id);
                if (model != null)
                {
                    model.ActualPath = actualPath;
                    sqliteOperate.Add(new Operators((int)OperatStatus.Update, model));
                    autoreflesh.Set();
                }
            }
            return true;
        }

        /// <summary>
        /// Renames the first cached model with this server Id and queues an Update. Returns true
        /// whether or not a row matched.
        /// </summary>
        public bool UpdateName(long id, string fileName)
        {
            lock (sqliteCatch)
            {
                var model = sqliteCatch.FirstOrDefault(x => x.Id == id);
                if (model != null)
                {
                    model.Name = fileName;
                    sqliteOperate.Add(new Operators((int)OperatStatus.Update, model));
                    autoreflesh.Set();
                }
            }
            return true;
        }

        /// <summary>
        /// The LocalId variants queue key 4. RefleshCatch runs the same UPDATE statement for key 4
        /// as it does for an Update.
        /// </summary>
        public bool UpdateActualPathByLocalId(long id, string actualPath)
        {
            lock (sqliteCatch)
            {
                var model = sqliteCatch.FirstOrDefault(x => x.LocalId == id);
                if (model != null)
                {
                    model.ActualPath = actualPath;
                    sqliteOperate.Add(new Operators(4, model));
                    autoreflesh.Set();
                }
            }
            return true;
        }

        public bool UpdateNameByLocalId(long id, string fileName)
        {
            lock (sqliteCatch)
            {
                var model = sqliteCatch.FirstOrDefault(x => x.LocalId == id);
                if (model != null)
                {
                    model.Name= fileName;
                    sqliteOperate.Add(new Operators(4, model));
                    autoreflesh.Set();
                }
            }
            return true;
        }

        public bool UpdateSyncByLocalId(long id, HasSync hasSync)
        {
            lock (sqliteCatch)
            {
                var model = sqliteCatch.FirstOrDefault(x => x.LocalId == id);
                if (model != null)
                {
                    model.HasSync = hasSync;
                    sqliteOperate.Add(new Operators(4, model));
                    autoreflesh.Set();
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the HasSync value as a number, or -1 when the path isn't found. With caching it
        /// reads the list; without caching it asks GetSqliteValue for the stored hasSync column.
        /// </summary>
        public long GetSyncActualPath(string path)
        {
            if (hasCatch)
            {
                var m = sqliteCatch.FirstOrDefault(x => x.ActualPath == path);
                if (m != null)
                {
                    return (int)m.HasSync;
                }
            }
            else
            {
                var m = GetSqliteValue("actualPath", path);
                if (m != null)
                {
                    return (long)m;
                }
            }
            return -1;
        }

        public void Delete(string actualPath)
        {
            lock (sqliteCatch)
            {
                // A blank path returns before any lookup, so nothing is removed or queued.
                if (string.IsNullOrWhiteSpace(actualPath))
                {
                    return;
                }
                var model = sqliteCatch.FirstOrDefault(x => x.ActualPath == actualPath);
                if (model != null)
                {
                    // The model leaves the cache at once, while its database row stays until the
                    // worker runs the queued Delete.
                    sqliteCatch.Remove(model);
                    sqliteOperate.Add(new Operators((int)OperatStatus.Delete,model));
                    autoreflesh.Set();
                }
            }
        }

        public void Delete(long id)
        {
            lock (sqliteCatch)
            {
                var model = sqliteCatch.FirstOrDefault(x => x.Id == id);
                if (model != null)
                {
                    sqliteCatch.Remove(model);
                    sqliteOperate.Add(new Operators((int)OperatStatus.Delete,model));
                    autoreflesh.Set();
                }
            }
        }

        /// <summary>
        /// Queues DeleteEntity. RefleshCatch issues the same DELETE for this key as for Delete.
        /// </summary>
        public void DeleteByLocalId(int localId)
        {
            lock (sqliteCatch)
            {
                var model = sqliteCatch.FirstOrDefault(x => x.LocalId == localId);
                if (model != null)
                {
                    sqliteCatch.Remove(model);
                    sqliteOperate.Add(new Operators((int)OperatStatus.DeleteEntity, model));
                    autoreflesh.Set();
                }
            }
        }

        public void ClearData()
        {
            // Removes every row in the table, whatever its userid, directly and outside the queue.
            // It then empties the cache and wakes the worker.
            using (var conn = EvlaTo.GetSQLiteConnection())
            {
                using (var cmd = conn.CreateCommand())
                {
                    var strFrm = string.Format("Delete From {0}",  TableName);
                    cmd.CommandText = strFrm;
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
            sqliteCatch.Clear();
            autoreflesh.Set();
        }

        /// <summary>
        /// Sums FileSize over the cached rows, which gives 0 for an empty list.
        /// </summary>
        public long GetUseSize()
        {
            return sqliteCatch.Sum(x => x.FileSize);
        }

        /// <summary>
        /// Resolves the user id, then discards pending operations and reloads the cache from
        /// base.All(), keeping only rows with that UserId. An empty userId selects the first user
        /// with a non-empty loginTime. If no user is found the id is -1, and the cache holds only
        /// rows whose UserId is -1.
        /// </summary>
        public void UpdateLoginUser(string userId="")
        {
            loginUserId = GetLoginUser(userId);
            if (hasCatch)
            {
                sqliteOperate.Clear();
                sqliteCatch = base.All().FindAll(x => x.UserId == loginUserId);
            }
        }

        /// <summary>
        /// Links each cached model to a parent. ParentId 0 gets a directory placeholder with Id 0.
        /// Any other ParentId is resolved by calling the Find override with the name "id", which
        /// yields null when nothing matches.
        /// </summary>
        public void UpdateParentModel()
        {
            if (hasCatch)
            {
                foreach (var s in sqliteCatch)
                {
                    // A fresh placeholder is built for each child of the root, so those children
                    // don't share one parent instance.
                    if (s.ParentId == 0)
                    { var model = new CloudFileModel()
                    {
                        Id = 0,
                        IsDir = true
                    };
                        s.ParentModel = model;
                    }
                    else
                    {
                        s.ParentModel = Find("id", s.ParentId);
                    }
                }
            }
        }

        public override List<CloudFileModel> All()
        {
            // Returns the live cached list rather than a copy, so callers see later adds and
            // removals.
            return sqliteCatch;
        }

        /// <summary>
        /// A null model logs the current stack trace and throws NullReferenceException. Otherwise
        /// the model is queued before it has a LocalId; RefleshCatch sets LocalId from the result
        /// of running the insert.
        /// </summary>
        public override void Add(CloudFileModel model)
        {
            if (model == null)
            {
                var stackTrace = new StackTrace().ToString();
                Log.ErrorFormat("Add CloudFileModel Is Null:{0}", stackTrace);
                throw new NullReferenceException("Add CloudFileModel Is Null");
            }
            lock (sqliteCatch)
            {
                sqliteOperate.Add(new Operators((int)OperatStatus.Add, model));
                sqliteCatch.Add(model);
                autoreflesh.Set();
            }
        }

        /// <summary>
        /// Unlike the other mutators, this deletes through base.Delete right away inside the lock
        /// and queues nothing. The Set only wakes the worker.
        /// </summary>
        public override void Delete(List<long> ids)
        {
            lock (sqliteCatch)
            {
                base.Delete(ids);
                sqliteCatch.RemoveAll(x => ids.Contains(x.Id));
                autoreflesh.Set();
            }
        }

        /// <summary>
        /// Queues the update, then replaces the cached entry that has the same LocalId when it is a
        /// different instance. If no entry matches, t is null, List.Remove(null) returns false, and
        /// the model is simply appended.
        /// </summary>
        public override void Update(CloudFileModel model)
        {
            if (model == null)
            {
                var stackTrace = new StackTrace().ToString();
                Log.ErrorFormat("Update CloudFileModel Is Null:{0}", stackTrace);
                throw new NullReferenceException("Update CloudFileModel Is Null");
            }
            lock (sqliteCatch)
            {
                sqliteOperate.Add(new Operators((int)OperatStatus.Update, model));
                //引用类型的修改
                var t = sqliteCatch.FirstOrDefault(x => x.LocalId == model.LocalId);
                if (t != model)
                {
                    sqliteCatch.Remove(t);
                    sqliteCatch.Add(model);
                }
                autoreflesh.Set();
            }
        }

        /// <summary>
        /// Same as Update but matches the cached entry by server Id.
        /// </summary>
        public override void UpdateById(CloudFileModel model)
        {
            if (model == null)
            {
                var stackTrace = new StackTrace().ToString();
                Log.ErrorFormat("UpdateById CloudFileModel Is Null:{0}",stackTrace);
                throw new NullReferenceException("UpdateById CloudFileModel Is Null");
            }
            lock (sqliteCatch)
            {
                //引用对象可以直接修改
                sqliteOperate.Add(new Operators((int)OperatStatus.Update, model));
                //引用类型的修改
                var t = sqliteCatch.FirstOrDefault(x => x.Id == model.Id);
                if (t != model)
                {
                    sqliteCatch.Remove(t);
                    sqliteCatch.Add(model);
                }
                autoreflesh.Set();
            }
        }

        /// <summary>
        /// Looks the name up as a property, public or not, and falls back to a field. It converts
        /// fieldValue to that member's type with Convert.ChangeType and compares with Equals; for
        /// example, the string "5" given for an int member becomes 5. Returns null when neither a
        /// property nor a field matches, and an empty list when no row matches. A null fieldValue
        /// makes ChangeType throw for a value-type member and return null for a reference type,
        /// which leads to the ArgumentException.
        /// </summary>
        public override List<CloudFileModel> FindAll(string fieldName, object fieldValue)
        {
            lock (sqliteCatch)
            {
                var prop = typeof(CloudFileModel).GetProperty(fieldName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (prop != null)
                {
                    Type convertsionType = prop.PropertyType;
                    object newValue = Convert.ChangeType(fieldValue, convertsionType);
                    if (newValue == null)
                    {
                        throw new ArgumentException("参数类型不一致");
                    }
                    else
                    {
                        return sqliteCatch.FindAll(x => newValue.Equals(prop.GetValue(x)));
                    }
                }
                else
                {
                    var file = typeof(CloudFileModel).GetField(fieldName,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (file != null)
                    {
                        Type convertsionType = file.FieldType;
                        object newValue = Convert.ChangeType(fieldValue, convertsionType);
                        if (newValue == null)
                        {
                            throw new ArgumentException("参数类型不一致");
                        }
                        else
                        {
                            return sqliteCatch.FindAll(x => newValue.Equals(file.GetValue(x)));
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Same member lookup and conversion as FindAll, but returns the first matching cached row,
        /// or null.
        /// </summary>
        public override CloudFileModel Find<TV>(string field, TV fieldValue)
        {
            lock (sqliteCatch)
            {
                var prop = typeof(CloudFileModel).GetProperty(field,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (prop != null)
                {
                    Type convertsionType = prop.PropertyType;
                    object newValue = Convert.ChangeType(fieldValue, convertsionType);
                    if (newValue == null)
                    {
                        throw new ArgumentException("参数类型不一致");
                    }
                    else
                    {
                        return sqliteCatch.FirstOrDefault(x => newValue.Equals(prop.GetValue(x)));
                    }
                }
                else
                {
                    var file = typeof(CloudFileModel).GetField(field,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (file != null)
                    {
                        Type convertsionType = file.FieldType;
                        object newValue = Convert.ChangeType(fieldValue, convertsionType);
                        if (newValue == null)
                        {
                            throw new ArgumentException("参数类型不一致");
                        }
                        else
                        {
                            return sqliteCatch.FirstOrDefault(x => newValue.Equals(file.GetValue(x)));
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up a cached row by server Id only, returning null when there is none.
        /// </summary>
        public CloudFileModel FindModel(long id)
        {
            lock (sqliteCatch)
            {
                return sqliteCatch.FirstOrDefault(s => s.Id == id);
            }
        }

        /// <summary>
        /// Flushes whenever the queue is non-empty, then waits up to 10000 ms or until a Set. The
        /// loop ends once the queue field becomes null.
        /// </summary>
        private void RefleshThread()
        {
            while (sqliteOperate != null)
            {
                if (sqliteOperate.Count > 0)
                {
                    RefleshCatch();
                }
                autoreflesh.WaitOne(10000);
            }
        }

        /// <summary>
        /// Runs on the worker. All queued operations go through one command and one transaction, so
        /// they either commit together or roll back together.
        /// </summary>
        private void RefleshCatch()
        {
            using (var conn = EvlaTo.GetSQLiteConnection())
            {
                using (var cmd = conn.CreateCommand())
                {
                    var tran = conn.BeginTransaction();
                    Operators oprator = null;
                    List<Operators> batch;
                    lock (sqliteCatch)
                    {
                        // Takes a snapshot while locked so mutators can keep queuing while SQL
                        // runs. Entries added during the run wait for the next pass.
                        batch = sqliteOperate.ToList();
                    }
                    try
                    {
                        foreach (var item in batch)
                        {
                            oprator = item;
                            // A null entry is logged, removed from the queue and skipped.
                            if (oprator == null)
                            {
                                Log.Info("oprator is Null");
                                lock (sqliteCatch)
                                {
                                    sqliteOperate.Remove(oprator);
                                }
                                continue;
                            }
                            switch (oprator.Key)
                            {
                                case (int)OperatStatus.Add:
                                    // The result of running the INSERT is stored as the model's
                                    // LocalId, the key that later UPDATE and DELETE statements
                                    // match on.
                                    oprator.Value.LocalId = ExecuteScalar(cmd, GetAddString(cmd, oprator.Value));
                                    break;
                                case (int)OperatStatus.Delete:
                                    ExecuteNonQuery(cmd, GetDeleteString(oprator.Value));
                                    break;
                                case (int)OperatStatus.Update:
                                    ExecuteNonQuery(cmd, GetUpdateString(cmd, oprator.Value));
                                    break;
                                case 4:
                                    ExecuteNonQuery(cmd, GetUpdateString(cmd, oprator.Value));
                                    break;
                                case (int)OperatStatus.DeleteEntity:
                                    ExecuteNonQuery(cmd, GetDeleteString(oprator.Value));
                                    break;
                            }
                        }
                        tran.Commit();
                        // Operations are removed only after the batch commits, so a rollback
                        // leaves them queued.
                        lock (sqliteCatch)
                        {
                            foreach (var done in batch)
                            {
                                sqliteOperate.Remove(done);
                            }
                        }
                    }
                    catch (NullReferenceException ex)
                    {
                        // Rolls back the whole batch but drops only the operation being processed
                        // when the exception came, so that operation is not retried forever. The
                        // rest of the snapshot stays queued and runs again on the next pass.
                        tran.Rollback();
                        Log.Error(oprator);
                        Log.Error("RefleshCatch NullReferenceException:", ex);
                        lock (sqliteCatch)
                        {
                            sqliteOperate.Remove(oprator);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other failure rolls back and leaves every snapshot entry queued. The
                        // batch is retried on the next wake or after the 10 second timeout.
                        tran.Rollback();
                        Log.Error("RefleshCatch:", ex);
                        Log.Error(oprator);
                    }
                }
                conn.Close();
            }
        }

        private string GetUpdateString(SQLiteCommand cmd, CloudFileModel model)
        {
            var datalist = new StringBuilder();
            foreach (var update in
                typeof(CloudFileModel).GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(x => !x.CustomAttributes.Any(att => att.AttributeType == typeof(SQLiteIgnoreAttribute)))
                    .Where(p => String.Compare(p.Name,"localId",StringComparison.OrdinalIgnoreCase)!=0))
            {
                if (datalist.Length > 0) datalist.Append(",");
                datalist.Append(string.Format("{0}=@{0}",update.Name));
                if (update.PropertyType.IsEnum)
                {
                    cmd.Parameters.AddWithValue(update.Name, (int)update.GetValue(model));
                }
                else
                cmd.Parameters.AddWithValue(update.Name, update.GetValue(model));
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("UPDATE {0} SET {1} WHERE localId={2} or (id = {3} and id <> 0)", TableName, datalist, model.LocalId,model.Id));
            return sb.ToString();
        }

        /// <summary>
        /// Uses the same column selection as GetUpdateString. Because localId is left out of the
        /// column list, the inserted row gets no value for it from this statement.
        /// </summary>
        private string GetAddString(SQLiteCommand cmd,CloudFileModel model)
        {
            var datalist = new StringBuilder();
            var values = new StringBuilder();
            foreach (var update in
                typeof(CloudFileModel).GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(x => !x.CustomAttributes.Any(att => att.AttributeType == typeof(SQLiteIgnoreAttribute)))
                    .Where(p => String.Compare(p.Name, "localId", StringComparison.OrdinalIgnoreCase) != 0))
            {
                if (datalist.Length > 0) datalist.Append(",");
                datalist.Append(update.Name);
                if(values.Length>0) values.Append(",");
                values.Append("@"+update.Name);
                if (update.PropertyType.IsEnum)
                {
                    cmd.Parameters.AddWithValue(update.Name, (int)update.GetValue(model));
                }
                else
                    cmd.Parameters.AddWithValue(update.Name, update.GetValue(model));
            }
            var sql = new StringBuilder();
            sql.Append(string.Format("Insert Into {0}({1}) VALUES({2})", TableName, datalist, values));
            return sql.ToString();
        }

        private string GetDeleteString(CloudFileModel model)
        {
            // The placeholders are filled in the order LocalId, loginUserId, Id, and the statement
            // only removes rows belonging to the current loginUserId.
            return string.Format("Delete From {0} WHERE (localId = {1} or (id = {3} and id <> 0)) and userid = {2}", TableName, model.LocalId, loginUserId,model.Id);
        }

        /// <summary>
        /// First reads the id of a user whose loginTime isn't null and stores it in loginUserId as
        /// a side effect, returning null if there is none. It then selects hasSync where the named
        /// column equals the bound param for that user. The column name goes into the text, while
        /// the value is bound as a parameter. Exceptions are printed and null is returned.
        /// </summary>
        private object GetSqliteValue(string name, object param)
        {
            using (var conn = EvlaTo.GetSQLiteConnection())
            {
                using (var cmd = conn.CreateCommand())
                {
                    try
                    {
                        cmd.CommandText = "SELECT ID FROM UserInfo WHERE loginTime IS NOT NULL";
                        var value = cmd.ExecuteScalar();
                        if (value != null && value != DBNull.Value)
                        {
                            loginUserId = long.Parse(value.ToString());
                        }
                        else
                        {
                            return null;
                        }

                        var str = new StringBuilder();
                        str.Append(string.Format("Select hasSync From {0} WHERE {1}=@{1} and userid = {2}", TableName, name, loginUserId));
                        cmd.CommandText = str.ToString();
                        cmd.Parameters.AddWithValue(name, param);
                        value = cmd.ExecuteScalar();
                        if (value != null && value != DBNull.Value)
                        {
                            return (long) value;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
                conn.Close();
            }
            return null;
        }

        /// <summary>
        /// With an empty userId this takes the first user whose loginTime is neither null nor
        /// empty; otherwise it requires that Id too. Returns -1 when no row is found or a query
        /// fails.
        /// </summary>
        private long GetLoginUser(string userId="")
        {
            using (var conn = EvlaTo.GetSQLiteConnection())
            {
                using (var cmd = conn.CreateCommand())
                {
                    try
                    {
                        if (string.IsNullOrEmpty(userId))
                        {
                            cmd.CommandText = "SELECT ID FROM UserInfo WHERE loginTime IS NOT NULL and loginTime <> ''";
                        }
                        else
                        {
                            cmd.CommandText = "SELECT ID FROM UserInfo WHERE loginTime IS NOT NULL and loginTime <> '' and Id = @userId";
                            cmd.Parameters.AddWithValue("userId", userId);
                        }

                        var value = cmd.ExecuteScalar();
                        if (value != null && value != DBNull.Value)
                        {
                            return long.Parse(value.ToString());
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

        /// <summary>
        /// Pairs an operation key with a model reference. RefleshCatch compares the key against
        /// OperatStatus values and 4, and both parts are read-only after construction.
        /// </summary>
        private class Operators
        {
            private int key;
            private CloudFileModel value;

            public int Key
            {
                get { return key; }
                private set { key = value; }
            }

            public CloudFileModel Value
            {
                get { return value; }
                private set { this.value = value; }
            }

            public Operators(int key, CloudFileModel value)
            {
                Key = key;
                Value = value;
            }

            /// <summary>
            /// Formats the entry as "[key-model]"; RefleshCatch logs the failed operation when its
            /// batch rolls back.
            /// </summary>
            public override string ToString()
            {
                return string.Format("[{0}-{1}]", key, Value);
            }
        }
    }
}
