/*
 * Reads Chinese character records from a SQLite table and turns each row into a CharacterInfo,
 * with pinyin, strokes and stroke medians parsed from JSON text columns. A lazily created shared
 * instance opens the database file named by Constants.HanziDbFile, while the public constructor
 * accepts any connection string. FindInfoByCharacter sits in front of Find and keeps each record
 * it finds in a per-instance dictionary, so repeated lookups of one character reach the database
 * once. Find builds its own parameterised query; the other overrides pass straight to the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text.RegularExpressions;
using Com.Zenvelin.Constant;
using Com.Zenvelin.SQLite.Model;
using Newtonsoft.Json;

namespace Com.Zenvelin.SQLite.Bll
{
    /// <summary>
    /// 字库数据存储表
    /// </summary>
    public class BLLChineseCharacter : BLLBase<CharacterInfo>
    {
        /// <summary>
        /// Cache keyed by the character text; it is filled only by FindInfoByCharacter and never
        /// cleared.
        /// </summary>
        private Dictionary<string,CharacterInfo> characterInfoDic;
        private string connectionString;

        private static BLLChineseCharacter instance;

        /// <summary>
        /// 共用的字库，读程序目录下随安装程序提供的 hanzi.db（Constants.HanziDbFile）
        /// </summary>
        public static BLLChineseCharacter Instance
        {
            // Created on first access, so the connection string is fixed from then on, e.g. "Data
            // Source=<path>;Version=3".
            get
            {
                if (instance == null)
                {
                    instance = new BLLChineseCharacter("Data Source=" + Constants.HanziDbFile + ";Version=3");
                }
                return instance;
            }
        }

        public BLLChineseCharacter(string connectionString) : base("CharacterInfo")
        {
            characterInfoDic =new Dictionary<string, CharacterInfo>();
            this.connectionString = connectionString;
        }

        public CharacterInfo FindInfoByCharacter(string character)
        {
            CharacterInfo characterInfo;
            // On a hit the cached object is returned as is, so later Add, Delete or Update calls
            // are not reflected in it.
            if (characterInfoDic.ContainsKey(character))            
                characterInfo = characterInfoDic[character];            
            else
            {
                // A null result is not cached, so a missing character is queried again on every
                // call.
                characterInfo = this.Find("Character", character);
                if (characterInfo != null)                
                    characterInfoDic.Add(character, characterInfo);                
            }            
            return characterInfo;
        }

        /// <summary>
        /// 增
        /// </summary>
        /// <param name="model"></param>
        public override void Add(CharacterInfo model)
        {
            base.Add(model);
        }

        /// <summary>
        /// 取out数
        /// </summary>
        /// <returns></returns>
        public override List<CharacterInfo> All()
        {
            return base.All();
        }

        /// <summary>
        /// 单删，以某个字段为键删除
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        public override void Delete(string fieldName, object value)
        {
            base.Delete(fieldName, value);
        }

        /// <summary>
        /// 多删，以LocalId为键删除
        /// </summary>
        /// <param name="ids"></param>
        public override void Delete(params long[] ids)
        {
            base.Delete(ids);
        }

        /// <summary>
        /// 多删，以LocalId为键删除
        /// </summary>
        /// <param name="ids"></param>
        public override void Delete(List<long> ids)
        {
            base.Delete(ids);
        }

        /// <summary>
        /// 查询 以某个字段某个值查
        /// </summary>
        /// <param name="field"></param>
        /// <param name="fieldValue"></param>
        /// <returns></returns>
        public override CharacterInfo Find<TV>(string field, TV fieldValue)
        {
            // Stays null when no row matches or when any step below throws.
            CharacterInfo characterInfo = null;
            try
            {                
                // The field name is spliced into the SQL text, so only identifier-like names pass:
                // "Character" matches, while "1abc" or "a b" throws, which the catch below logs
                // before returning null.
                if (!Regex.IsMatch(field, "^[A-Za-z_][A-Za-z0-9_]*$"))
                    throw new ArgumentException("Invalid field name", "field");
                using (var conn = EvlaTo.GetSQLiteConnection(connectionString))
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        // With field "Character" this yields "... WHERE Character=@Character", and
                        // the value travels as a parameter.
                        cmd.CommandText = string.Format("Select * from {0} WHERE {1}=@{1}", TableName, field);
                        cmd.Parameters.AddWithValue(field, fieldValue);
                        using (var da = new SQLiteDataAdapter(cmd))
                        {
                            DataTable dt = new DataTable();
                            da.Fill(dt);
                            // Each row overwrites the previous object, so with several matches the
                            // last row is the one returned.
                            foreach (DataRow dr in dt.Rows)
                            {
                                characterInfo = new CharacterInfo();
                                characterInfo.Character = dr["Character"].ToString();
                                characterInfo.LocalId = Convert.ToInt32(dr["ID"]);
                                characterInfo.Radical = dr["Radical"].ToString();
                                // Pinyin, Strokes and Medians hold JSON text; a malformed column
                                // throws into the catch, discarding the whole lookup.
                                characterInfo.Pinyins = JsonConvert.DeserializeObject<List<PinyinInfo>>(dr["Pinyin"].ToString());
                                characterInfo.Strokes = JsonConvert.DeserializeObject<List<string>>(dr["Strokes"].ToString());
                                characterInfo.Medians = JsonConvert.DeserializeObject<List<double[,]>>(dr["Medians"].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers see only a null or earlier result,
                // never an exception.
                Log.Error(ex);
            }
            return characterInfo;
        }

        /// <summary>
        /// 查询 以某个字段某个值查
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <returns></returns>
        public override List<CharacterInfo> FindAll(string fieldName, object fieldValue)
        {
            return base.FindAll(fieldName, fieldValue);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="model"></param>
        public override void Update(CharacterInfo model)
        {

            base.Update(model);
        }
    }
}
