namespace Com.Zenvelin.SQLite.Model
{
    /// <summary>
    /// Stage holds text codes such as "2", so compare it as a string, not a number.
    /// </summary>
    public class PoetryGradeWorksRange : ModelBase
    {
        /// <summary>
        /// 学段：小学2，初中3，高中4
        /// </summary>
        public string Stage { get; set; }

        /// <summary>
        /// 年级
        /// </summary>
        public string Grade { get; set; }

        /// <summary>
        /// 篇目范围
        /// </summary>
        public string Works { get; set; }
    }
}
