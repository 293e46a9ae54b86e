using Com.Zenvelin.Courseware.ViewModels;
using System.Collections.ObjectModel;

namespace Com.Zenvelin.Courseware.Interaction.DataModel
{
    /// <summary>
    /// 课件列表（/service-file/lib/items 的应答，也是课件的关联资源）
    /// </summary>
    public class CoursewareCollection : ObservableCollection<CoursewareModel>
    {
    }
}
