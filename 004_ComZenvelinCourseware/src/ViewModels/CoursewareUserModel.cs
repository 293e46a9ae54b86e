using Com.Zenvelin.DataModel;

namespace Com.Zenvelin.Courseware.ViewModels
{
    /// <summary>
    /// 资源库的登录用户。学段、学科、版本、册别的选择按“属性名+用户Id”存在配置里
    /// </summary>
    public class CoursewareUserModel : UserModel
    {
        /// <summary>
        /// 未登录的空用户
        /// </summary>
        public static new CoursewareUserModel Empty { get; } = new CoursewareUserModel { Id = -1, Name = "未登录" };

        public long Stage { get; set; }

        public long Subject { get; set; }

        public long Version { get; set; }

        public long Book { get; set; }
    }
}
