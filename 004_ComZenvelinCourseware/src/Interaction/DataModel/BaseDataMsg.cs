using System.Collections.Generic;

namespace Com.Zenvelin.Courseware.Interaction.DataModel
{
    /// <summary>
    /// 资源库基础数据（/service-file/lib/baseData）：学段、学科、版本、册别与课件分类
    /// </summary>
    public class BaseDataMsg
    {
        public List<StagesMsg> Stages { get; set; } = new List<StagesMsg>();

        public List<SubjectsMsg> Subjects { get; set; } = new List<SubjectsMsg>();

        public List<VersionsMsg> Versions { get; set; } = new List<VersionsMsg>();

        public List<BooksMsg> Books { get; set; } = new List<BooksMsg>();

        public List<CategoriesMsg> Categories { get; set; } = new List<CategoriesMsg>();
    }

    /// <summary>
    /// 学段
    /// </summary>
    public class StagesMsg
    {
        public long StageId { get; set; }

        public string StageName { get; set; }
    }

    /// <summary>
    /// 学科，属于一个学段
    /// </summary>
    public class SubjectsMsg
    {
        public long SubjectId { get; set; }

        public string SubjectName { get; set; }

        public long StageId { get; set; }
    }

    /// <summary>
    /// 教材版本，ParentId 为学科Id
    /// </summary>
    public class VersionsMsg
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public long ParentId { get; set; }
    }

    /// <summary>
    /// 年级册别，ParentId 为版本Id
    /// </summary>
    public class BooksMsg
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public long ParentId { get; set; }
    }

    /// <summary>
    /// 课件分类
    /// </summary>
    public class CategoriesMsg
    {
        public long CategoryId { get; set; }

        public string CategoryName { get; set; }
    }
}
