/*
 * Reads poems from a SQLite database. Each public query builds its SQL text and binds the caller's
 * values as command parameters. It then fills a DataTable through SQLiteDataAdapter and turns each
 * result row into a new PoetryInfo. The methods share only the connectionString field and the
 * inherited TableName and keep no other state, so they can be called in any order. Add, Delete and
 * Update pass straight through to BLLBase. The keyword searches wrap each term as a %term% LIKE
 * pattern. SearchTitleAndContentByKeyword also ranks its hits with a CASE expression built by
 * AddCommandOrderByText.
 */
using Com.Zenvelin.SQLite.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace Com.Zenvelin.SQLite.Bll
{
    /// <summary>
    /// Data access for the Poetry table. Every query opens its own connection through EvlaTo with
    /// the stored connection string, maps each row column by column into a PoetryInfo, and logs and
    /// swallows any exception, so callers get null or an empty or partial list instead of an error.
    /// </summary>
    public class BLLPoetryInfo : BLLBase<PoetryInfo>
    {
        /// <summary>
        /// Set once by the constructor and passed to EvlaTo.GetSQLiteConnection at the start of
        /// every query method in this class. Nothing reassigns it, so an instance keeps using the
        /// same string for its whole life.
        /// </summary>
        private string connectionString;

        /// <summary>
        /// The base class receives only "Poetry". The connection string is not passed to it and is
        /// kept in this class alone.
        /// </summary>
        public BLLPoetryInfo(string connectionString) : base("Poetry")
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Forwards to BLLBase unchanged. Unlike the query methods below, this override has no
        /// try/catch of its own, so nothing thrown by the base call is caught here.
        /// </summary>
        public override void Add(PoetryInfo model)
        {
            base.Add(model);
        }

        /// <summary>
        /// Straight pass-through of the id list to BLLBase, with no logging or exception handling
        /// added here.
        /// </summary>
        public override void Delete(List<long> ids)
        {
            base.Delete(ids);
        }

        /// <summary>
        /// Straight pass-through to BLLBase, like Add and Delete.
        /// </summary>
        public override void Update(PoetryInfo model)
        {
            base.Update(model);
        }

        public override PoetryInfo Find<TV>(string field, TV fieldValue)
        {
            // Starts null and is returned unchanged when no row matches. If a conversion fails
            // after a row object was created, that partly filled object is what gets returned.
            PoetryInfo find = null;
            try
            {
                // The using blocks dispose the connection, command and adapter when the method
                // leaves, including when Fill or a conversion throws, so nothing is held open
                // between calls.
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        command.CommandText = string.Format("Select * from {0} WHERE {1}=@{1}", TableName, field);
                        // Binds fieldValue to the parameter named after field, so the value itself
                        // never becomes part of the SQL text.
                        command.Parameters.AddWithValue(field, fieldValue);
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            DataTable dataTable = new DataTable();
                            // Fill runs the SELECT and loads every matching row into memory before
                            // the loop starts.
                            adapter.Fill(dataTable);
                            // Each row overwrites find, so when several rows match, the one read
                            // last is returned.
                            foreach (DataRow row in dataTable.Rows)
                            {
                                find = new PoetryInfo();
                                // WorkId goes through its string form into Convert.ToInt32. A NULL
                                // WorkId becomes "" and throws FormatException, and a value beyond
                                // the int range throws OverflowException; both end in the catch
                                // below.
                                find.Id = Convert.ToInt32(row["WorkId"].ToString());
                                // Text columns use ToString, so a NULL cell arrives as an empty
                                // string, not null.
                                find.Title = row["Title"].ToString();
                                find.Author = row["Author"].ToString();
                                find.Dynasty = row["Dynasty"].ToString();
                                find.Foreword = row["Foreword"].ToString();
                                find.Content = row["Content"].ToString();
                                find.Kind = row["Kind"].ToString();
                                find.Introduce = row["Introduce"].ToString();
                                find.Annotation = row["Annotation"].ToString();
                                find.Translation = row["Translation"].ToString();
                                find.Appreciation = row["Appreciation"].ToString();
                                find.Layout = row["Layout"].ToString();
                                find.Wiki = row["Wiki"].ToString();
                                find.Image = row["Image"].ToString();
                                find.Theme = row["Theme"].ToString();
                                // These four columns are looked up by their exact Chinese header
                                // text, full-width punctuation included. If a header differs by
                                // even one character, the DataRow indexer throws ArgumentException
                                // and the method falls into the catch.
                                find.IsWavCorrect = row["？朗诵是否正确（0：缺少；1：正确，2：错误）"].ToString();
                                find.Grade = row["学段"].ToString();
                                find.Textbook = row["课本"].ToString();
                                find.BackgroundMusic = row["配乐"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Logs and drops the exception; the method then returns whatever find holds at
                // that moment.
                Log.Error(exception);
            }

            return find;
        }

        /// <summary>
        /// Same lookup as Find, but keeps every matching row in DataTable order instead of only the
        /// last one. No match gives an empty list; the result is never null, because finds is
        /// created up front and never replaced.
        /// </summary>
        public List<PoetryInfo> FindList<TV>(string field, TV fieldValue)
        {
            var finds = new List<PoetryInfo>();
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        // Same rule on field as in Find: it becomes both the column name and the
                        // parameter name.
                        command.CommandText = string.Format("Select * from {0} WHERE {1}=@{1}", TableName, field);
                        command.Parameters.AddWithValue(field, fieldValue);
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            DataTable dataTable = new DataTable();
                            adapter.Fill(dataTable);
                            // Each row gets its own PoetryInfo, so the list holds one entry per
                            // matching row.
                            foreach (DataRow row in dataTable.Rows)
                            {
                                var find = new PoetryInfo();
                                find.Id = Convert.ToInt32(row["WorkId"].ToString());
                                find.Title = row["Title"].ToString();
                                find.Author = row["Author"].ToString();
                                find.Dynasty = row["Dynasty"].ToString();
                                find.Foreword = row["Foreword"].ToString();
                                find.Content = row["Content"].ToString();
                                find.Kind = row["Kind"].ToString();
                                find.Introduce = row["Introduce"].ToString();
                                find.Annotation = row["Annotation"].ToString();
                                find.Translation = row["Translation"].ToString();
                                find.Appreciation = row["Appreciation"].ToString();
                                find.Layout = row["Layout"].ToString();
                                find.Wiki = row["Wiki"].ToString();
                                find.Image = row["Image"].ToString();
                                find.Theme = row["Theme"].ToString();
                                find.IsWavCorrect = row["？朗诵是否正确（0：缺少；1：正确，2：错误）"].ToString();
                                find.Grade = row["学段"].ToString();
                                find.Textbook = row["课本"].ToString();
                                find.BackgroundMusic = row["配乐"].ToString();

                                // A row is added only after all nineteen columns have been read. A
                                // row that fails midway is left out, and the rows after it are not
                                // read either, because the catch ends the loop.
                                finds.Add(find);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            // After a failure this still holds the rows converted before the error.
            return finds;
        }

        /// <summary>
        /// Loads every poem whose WorkId is in a comma-separated list. workIds is turned into text
        /// with Convert.ToString, so it can be a string or any value whose string form is such a
        /// list. A null argument converts to "" and yields no ids.
        /// </summary>
        public List<PoetryInfo> FindByWorkIds<TV>(TV workIds)
        {
            var finds = new List<PoetryInfo>();
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        // Splits on commas, trims spaces, strips surrounding single or double
                        // quotes, trims again and drops empty pieces. For example, 3, '7' ,, "x"
                        // gives the three entries 3, 7 and x.
                        var ids = Convert.ToString(workIds)
                            .Split(',')
                            .Select(s => s.Trim().Trim('\'', '"').Trim())
                            .Where(s => s.Length > 0)
                            .ToList();
                        // Placeholder names @id0, @id1, … are collected in the same order as ids,
                        // so position i in the IN list is bound to ids[i].
                        var names = new List<string>();
                        for (int i = 0; i < ids.Count; i++)
                        {
                            names.Add("@id" + i);
                            long id;
                            // Pieces that parse as long are bound as integers and any other piece
                            // as its text. In the example above, 3 and 7 bind as numbers and x
                            // binds as the string "x".
                            if (long.TryParse(ids[i], out id))
                                command.Parameters.AddWithValue("id" + i, id);
                            else
                                command.Parameters.AddWithValue("id" + i, ids[i]);
                        }
                        // The SQL text holds only the generated placeholders, never the ids
                        // themselves. Three ids give "WorkId in(@id0,@id1,@id2)"; no ids give an
                        // empty "in()" list with no parameters.
                        command.CommandText = string.Format("Select * from {0} WHERE WorkId in({1})", TableName, string.Join(",", names));
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            DataTable dataTable = new DataTable();
                            adapter.Fill(dataTable);
                            // Rows arrive in the order the database returns them, not the order of
                            // workIds. An id repeated in the input does not repeat the row,
                            // because IN only tests membership.
                            foreach (DataRow row in dataTable.Rows)
                            {
                                var find = new PoetryInfo();
                                find.Id = Convert.ToInt32(row["WorkId"].ToString());
                                find.Title = row["Title"].ToString();
                                find.Author = row["Author"].ToString();
                                find.Dynasty = row["Dynasty"].ToString();
                                find.Foreword = row["Foreword"].ToString();
                                find.Content = row["Content"].ToString();
                                find.Kind = row["Kind"].ToString();
                                find.Introduce = row["Introduce"].ToString();
                                find.Annotation = row["Annotation"].ToString();
                                find.Translation = row["Translation"].ToString();
                                find.Appreciation = row["Appreciation"].ToString();
                                // Image, Theme, Layout and Wiki are assigned in a different order
                                // than in the other methods. Each property is set independently,
                                // so the resulting object is the same.
                                find.Image = row["Image"].ToString();
                                find.Theme = row["Theme"].ToString();
                                find.Layout = row["Layout"].ToString();
                                find.Wiki = row["Wiki"].ToString();
                                find.IsWavCorrect = row["？朗诵是否正确（0：缺少；1：正确，2：错误）"].ToString();
                                find.Grade = row["学段"].ToString();
                                find.Textbook = row["课本"].ToString();
                                find.BackgroundMusic = row["配乐"].ToString();

                                finds.Add(find);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return finds;
        }

        /// <summary>
        /// Counts one author's works with COUNT(WorkId), so rows with a NULL WorkId are not
        /// counted. Returns 0 when the query fails.
        /// </summary>
        public int FindWorksCountByName(string author)
        {
            // Stays 0 unless the COUNT row is read, so a failed query and an author with no works
            // both give 0.
            var WorkCount = 0;
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        // The format string uses only {1}, so the table name here is the literal
                        // Poetry and {1} becomes Author. The result is "... WHERE Author=@Author
                        // AND Author <> '佚名'". Because the second condition excludes rows whose
                        // Author is exactly '佚名', passing that name always returns 0.
                        command.CommandText = string.Format("SELECT COUNT(WorkId) as works_count FROM Poetry p WHERE {1}=@{1} AND Author <> '佚名'", TableName,"Author");
                        // Only the author name is bound as a parameter; the excluded literal is
                        // fixed in the SQL text.
                        command.Parameters.AddWithValue("Author", author);
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            DataTable dataTable = new DataTable();
                            adapter.Fill(dataTable);
                            // COUNT without GROUP BY always returns exactly one row, so this loop
                            // runs once, even when no poem matches and the count is 0.
                            foreach (DataRow row in dataTable.Rows)
                            {
                                WorkCount = Convert.ToInt32(row["works_count"].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return WorkCount;
        }



        /// <summary>
        /// Returns poems whose Theme or Image contains tag as a substring. A null tag makes the
        /// pattern "%%", which matches every row where either column is not NULL.
        /// </summary>
        public List<PoetryInfo> FindWorksByTheme(string type, string tag)
        {
            var finds = new List<PoetryInfo>();
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        // Expands to "... WHERE Theme LIKE @Theme Or Image LIKE @Image". A poem
                        // that matches in both columns still appears once, since OR filters rows
                        // and does not repeat them.
                        command.CommandText = string.Format("Select * from {0} WHERE {1} LIKE @{1} Or {2} LIKE @{2}", TableName, "Theme", "Image");
                        // tag goes into the LIKE pattern without escaping, so a % or _ inside it
                        // also acts as a wildcard. SQLite's LIKE ignores ASCII case by default.
                        command.Parameters.AddWithValue("Theme", "%" + tag + "%");
                        command.Parameters.AddWithValue("Image", "%" + tag + "%");
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            DataTable dataTable = new DataTable();
                            adapter.Fill(dataTable);
                            foreach (DataRow row in dataTable.Rows)
                            {
                                var find = new PoetryInfo();
                                find.Id = Convert.ToInt32(row["WorkId"].ToString());
                                find.Title = row["Title"].ToString();
                                find.Author = row["Author"].ToString();
                                find.Dynasty = row["Dynasty"].ToString();
                                find.Foreword = row["Foreword"].ToString();
                                find.Content = row["Content"].ToString();
                                find.Kind = row["Kind"].ToString();
                                find.Introduce = row["Introduce"].ToString();
                                find.Annotation = row["Annotation"].ToString();
                                find.Translation = row["Translation"].ToString();
                                find.Appreciation = row["Appreciation"].ToString();
                                find.Layout = row["Layout"].ToString();
                                find.Wiki = row["Wiki"].ToString();
                                find.Image = row["Image"].ToString();
                                find.Theme = row["Theme"].ToString();
                                find.IsWavCorrect = row["？朗诵是否正确（0：缺少；1：正确，2：错误）"].ToString();
                                find.Grade = row["学段"].ToString();
                                find.Textbook = row["课本"].ToString();
                                find.BackgroundMusic = row["配乐"].ToString();

                                finds.Add(find);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return finds;
        }

        /// <summary>
        /// Searches by theme, optionally narrowed by the 学段 column that is read into Grade. The
        /// literal "全部" as type drops the 学段 condition; any other type must also appear inside 学段.
        /// A null type throws on Equals, and the method then returns an empty list.
        /// </summary>
        public List<PoetryInfo> FindWorksByGradeTheme(string type, string tag)
        {
            var finds = new List<PoetryInfo>();
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        // string.Equals here is an exact ordinal comparison, so "全部" with a
                        // trailing space goes to the narrowed branch.
                        if (type.Equals("全部"))
                        {
                            // Theme-only query with a single %tag% parameter.
                            command.CommandText = string.Format("Select * from {0} WHERE {1} LIKE @{1} ", TableName, "Theme");
                            command.Parameters.AddWithValue("Theme", "%" + tag + "%");
                        }
                        else
                        {
                            // Both conditions must hold. For example, type X and tag Y give 学段
                            // LIKE '%X%' And Theme LIKE '%Y%', so 学段 is also matched as a
                            // substring, not tested for equality.
                            command.CommandText = string.Format("Select * from {0} WHERE {1} LIKE @{1} And {2} LIKE @{2}", TableName, "学段", "Theme");
                            command.Parameters.AddWithValue("学段", "%" + type + "%");
                            command.Parameters.AddWithValue("Theme", "%" + tag + "%");
                        }
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            DataTable dataTable = new DataTable();
                            adapter.Fill(dataTable);
                            foreach (DataRow row in dataTable.Rows)
                            {
                                var find = new PoetryInfo();
                                find.Id = Convert.ToInt32(row["WorkId"].ToString());
                                find.Title = row["Title"].ToString();
                                find.Author = row["Author"].ToString();
                                find.Dynasty = row["Dynasty"].ToString();
                                find.Foreword = row["Foreword"].ToString();
                                find.Content = row["Content"].ToString();
                                find.Kind = row["Kind"].ToString();
                                find.Introduce = row["Introduce"].ToString();
                                find.Annotation = row["Annotation"].ToString();
                                find.Translation = row["Translation"].ToString();
                                find.Appreciation = row["Appreciation"].ToString();
                                find.Layout = row["Layout"].ToString();
                                find.Wiki = row["Wiki"].ToString();
                                find.Image = row["Image"].ToString();
                                find.Theme = row["Theme"].ToString();
                                find.IsWavCorrect = row["？朗诵是否正确（0：缺少；1：正确，2：错误）"].ToString();
                                find.Grade = row["学段"].ToString();
                                find.Textbook = row["课本"].ToString();
                                find.BackgroundMusic = row["配乐"].ToString();

                                finds.Add(find);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return finds;
        }

        /// <summary>
        /// Finds poems whose Content or Title contains any keyword and orders them by their best
        /// match. A Title hit ranks first, then Author hits, then Content hits; within each column,
        /// an earlier keyword ranks higher.
        /// </summary>
        public List<PoetryInfo> SearchTitleAndContentByKeyword(params string[] keyword)
        {
            var finds = new List<PoetryInfo>();
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        // The text is built piece by piece: this start, one OR group per keyword,
                        // then the ORDER BY. With no keywords nothing follows WHERE, the SQL does
                        // not parse, and the catch returns an empty list.
                        command.CommandText = string.Format("Select * from {0} WHERE", TableName);
                        for (int i = 0; i < keyword.Length; i++)
                        {
                            // Only the first group omits "Or", and every fragment ends in a space
                            // so the next one can be appended directly. Two keywords give "WHERE
                            // Content LIKE @key0 Or Title LIKE @key0 Or Content LIKE @key1 Or
                            // Title LIKE @key1 ".
                            if (i == 0)
                                command.CommandText += " Content LIKE @key" + i + " Or Title LIKE @key" + i + " ";
                            else
                                command.CommandText += "Or Content LIKE @key" + i + " Or Title LIKE @key" + i + " ";
                            // One parameter per keyword is shared by the WHERE clause and the
                            // ranking CASE below. A null keyword becomes "%%".
                            command.Parameters.AddWithValue("key" + i, "%" + keyword[i] + "%");
                        }
                        // CASE takes the first WHEN that holds, so each row's sort key is the
                        // smallest rank it earns. Rows with equal rank get no further ordering.
                        command.CommandText += "ORDER BY(CASE ";
                        // The rank counter is shared across all three column passes, so ranks run
                        // from 1 to three times the keyword count without gaps.
                        var index = 1;
                        // Three passes in fixed order (Title, Author, Content), so any Title hit
                        // outranks any Author hit, which outranks any Content hit. With two
                        // keywords the ranks are Title key0 1, Title key1 2, Author key0 3, Author
                        // key1 4, Content key0 5, Content key1 6.
                        for (int i = 0; i < 3; i++)
                        {
                            string selectString = "";
                            switch (i)
                            {
                                case 0:
                                    selectString = "Title"; break;
                                case 1:
                                    // Author is not part of the WHERE filter, so Author ranks only
                                    // reorder rows already selected through Content or Title.
                                    selectString = "Author"; break;
                                case 2:
                                    selectString = "Content"; break;
                            }
                            for (int j = 0; j < keyword.Length; j++)
                            {
                                // Adds one WHEN per keyword for the current column and advances
                                // the rank.
                                command.CommandText += AddCommandOrderByText(selectString, "@key" + j, index);
                                index++;
                            }
                        }
                        
                        // A row that matches no WHEN gets one past the last rank (7 with two
                        // keywords) and sorts after every other row.
                        command.CommandText += string.Format("ELSE {0} END)", index);
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            DataTable dataTable = new DataTable();
                            adapter.Fill(dataTable);
                            foreach (DataRow row in dataTable.Rows)
                            {
                                var find = new PoetryInfo();
                                find.Id = Convert.ToInt32(row["WorkId"].ToString());
                                find.Title = row["Title"].ToString();
                                find.Author = row["Author"].ToString();
                                find.Dynasty = row["Dynasty"].ToString();
                                find.Foreword = row["Foreword"].ToString();
                                find.Content = row["Content"].ToString();
                                find.Kind = row["Kind"].ToString();
                                find.Introduce = row["Introduce"].ToString();
                                find.Annotation = row["Annotation"].ToString();
                                find.Translation = row["Translation"].ToString();
                                find.Appreciation = row["Appreciation"].ToString();
                                find.Layout = row["Layout"].ToString();
                                find.Wiki = row["Wiki"].ToString();
                                find.Image = row["Image"].ToString();
                                find.Theme = row["Theme"].ToString();
                                find.IsWavCorrect = row["？朗诵是否正确（0：缺少；1：正确，2：错误）"].ToString();
                                find.Grade = row["学段"].ToString();
                                find.Textbook = row["课本"].ToString();
                                find.BackgroundMusic = row["配乐"].ToString();

                                finds.Add(find);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return finds;
        }

        private string AddCommandOrderByText(string content, string key, int index)
        {
            return string.Format("WHEN {0} LIKE {1} THEN {2} ", content, key, index);
        }

        /// <summary>
        /// Returns poems whose Author contains any of the keywords, with no ORDER BY. An empty
        /// keyword array leaves "WHERE" with no condition, which fails and yields an empty list.
        /// </summary>
        public List<PoetryInfo> SearchAuthorByKeyword(params string[] keyword)
        {
            var finds = new List<PoetryInfo>();
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        command.CommandText = string.Format("Select * from {0} WHERE", TableName);
                        for (int i = 0; i < keyword.Length; i++)
                        {
                            // Same joining rule as the title and content search: "Or" goes before
                            // every condition except the first, and each fragment ends in a space.
                            if(i == 0)
                                command.CommandText += " Author LIKE @key" + i + " ";
                            else
                                command.CommandText += "Or Author LIKE @key" + i + " ";
                            // Each keyword is bound as its own %keyword% pattern, so matching any
                            // one of them is enough.
                            command.Parameters.AddWithValue("key" + i, "%" + keyword[i] + "%");
                        }
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            DataTable dataTable = new DataTable();
                            adapter.Fill(dataTable);
                            foreach (DataRow row in dataTable.Rows)
                            {
                                var find = new PoetryInfo();
                                find.Id = Convert.ToInt32(row["WorkId"].ToString());
                                find.Title = row["Title"].ToString();
                                find.Author = row["Author"].ToString();
                                find.Dynasty = row["Dynasty"].ToString();
                                find.Foreword = row["Foreword"].ToString();
                                find.Content = row["Content"].ToString();
                                find.Kind = row["Kind"].ToString();
                                find.Introduce = row["Introduce"].ToString();
                                find.Annotation = row["Annotation"].ToString();
                                find.Translation = row["Translation"].ToString();
                                find.Appreciation = row["Appreciation"].ToString();
                                find.Layout = row["Layout"].ToString();
                                find.Wiki = row["Wiki"].ToString();
                                find.Image = row["Image"].ToString();
                                find.Theme = row["Theme"].ToString();
                                find.IsWavCorrect = row["？朗诵是否正确（0：缺少；1：正确，2：错误）"].ToString();
                                find.Grade = row["学段"].ToString();
                                find.Textbook = row["课本"].ToString();
                                find.BackgroundMusic = row["配乐"].ToString();

                                finds.Add(find);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return finds;
        }


        /// <summary>
        /// Single-keyword substring match on Title. An empty or null keyword yields "%%" and
        /// returns every poem whose Title is not NULL.
        /// </summary>
        public List<PoetryInfo> SearchTitleByKeyword(string keyword)
        {
            var finds = new List<PoetryInfo>();
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        command.CommandText = string.Format("Select * from {0} WHERE {1} LIKE @{1}", TableName, "Title");
                        // The keyword is not escaped, so % and _ inside it behave as LIKE
                        // wildcards.
                        command.Parameters.AddWithValue("Title", "%"+ keyword + "%");
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            DataTable dataTable = new DataTable();
                            adapter.Fill(dataTable);
                            foreach (DataRow row in dataTable.Rows)
                            {
                                var find = new PoetryInfo();
                                find.Id = Convert.ToInt32(row["WorkId"].ToString());
                                find.Title = row["Title"].ToString();
                                find.Author = row["Author"].ToString();
                                find.Dynasty = row["Dynasty"].ToString();
                                find.Foreword = row["Foreword"].ToString();
                                find.Content = row["Content"].ToString();
                                find.Kind = row["Kind"].ToString();
                                find.Introduce = row["Introduce"].ToString();
                                find.Annotation = row["Annotation"].ToString();
                                find.Translation = row["Translation"].ToString();
                                find.Appreciation = row["Appreciation"].ToString();
                                find.Layout = row["Layout"].ToString();
                                find.Wiki = row["Wiki"].ToString();
                                find.Image = row["Image"].ToString();
                                find.Theme = row["Theme"].ToString();
                                find.IsWavCorrect = row["？朗诵是否正确（0：缺少；1：正确，2：错误）"].ToString();
                                find.Grade = row["学段"].ToString();
                                find.Textbook = row["课本"].ToString();
                                find.BackgroundMusic = row["配乐"].ToString();

                                finds.Add(find);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return finds;
        }


        /// <summary>
        /// Substring match on Theme only, unlike FindWorksByTheme, which also checks Image.
        /// </summary>
        public List<PoetryInfo> SearchThemeByKeyword(string keyword)
        {
            var finds = new List<PoetryInfo>();
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        command.CommandText = string.Format("Select * from {0} WHERE {1} LIKE @{1}", TableName, "Theme");
                        command.Parameters.AddWithValue("Theme", "%" + keyword + "%");
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            DataTable dataTable = new DataTable();
                            adapter.Fill(dataTable);
                            foreach (DataRow row in dataTable.Rows)
                            {
                                var find = new PoetryInfo();
                                find.Id = Convert.ToInt32(row["WorkId"].ToString());
                                find.Title = row["Title"].ToString();
                                find.Author = row["Author"].ToString();
                                find.Dynasty = row["Dynasty"].ToString();
                                find.Foreword = row["Foreword"].ToString();
                                find.Content = row["Content"].ToString();
                                find.Kind = row["Kind"].ToString();
                                find.Introduce = row["Introduce"].ToString();
                                find.Annotation = row["Annotation"].ToString();
                                find.Translation = row["Translation"].ToString();
                                find.Appreciation = row["Appreciation"].ToString();
                                find.Layout = row["Layout"].ToString();
                                find.Wiki = row["Wiki"].ToString();
                                find.Image = row["Image"].ToString();
                                find.Theme = row["Theme"].ToString();
                                find.IsWavCorrect = row["？朗诵是否正确（0：缺少；1：正确，2：错误）"].ToString();
                                find.Grade = row["学段"].ToString();
                                find.Textbook = row["课本"].ToString();
                                find.BackgroundMusic = row["配乐"].ToString();

                                finds.Add(find);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return finds;
        }


        /// <summary>
        /// Substring match on Image only, with the same pattern rules as SearchTitleByKeyword.
        /// </summary>
        public List<PoetryInfo> SearchImageByKeyword(string keyword)
        {
            var finds = new List<PoetryInfo>();
            try
            {
                using (SQLiteConnection conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        command.CommandText = string.Format("Select * from {0} WHERE {1} LIKE @{1}", TableName, "Image");
                        command.Parameters.AddWithValue("Image", "%" + keyword + "%");
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            DataTable dataTable = new DataTable();
                            adapter.Fill(dataTable);
                            foreach (DataRow row in dataTable.Rows)
                            {
                                var find = new PoetryInfo();
                                find.Id = Convert.ToInt32(row["WorkId"].ToString());
                                find.Title = row["Title"].ToString();
                                find.Author = row["Author"].ToString();
                                find.Dynasty = row["Dynasty"].ToString();
                                find.Foreword = row["Foreword"].ToString();
                                find.Content = row["Content"].ToString();
                                find.Kind = row["Kind"].ToString();
                                find.Introduce = row["Introduce"].ToString();
                                find.Annotation = row["Annotation"].ToString();
                                find.Translation = row["Translation"].ToString();
                                find.Appreciation = row["Appreciation"].ToString();
                                find.Layout = row["Layout"].ToString();
                                find.Wiki = row["Wiki"].ToString();
                                find.Image = row["Image"].ToString();
                                find.Theme = row["Theme"].ToString();
                                find.IsWavCorrect = row["？朗诵是否正确（0：缺少；1：正确，2：错误）"].ToString();
                                find.Grade = row["学段"].ToString();
                                find.Textbook = row["课本"].ToString();
                                find.BackgroundMusic = row["配乐"].ToString();

                                finds.Add(find);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }

            return finds;
        }
    }
}
