/*
 * On each access the properties read through to CoursewareGlobal.Instance and its CoursewareModels
 * collection, so an instance holds no list of its own.
 */
using Com.Zenvelin.Courseware.Dictionaries;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace Com.Zenvelin.Courseware.ViewModels
{
    public class CoursewareModels : NotifyObject
    {
        public ObservableCollection<CoursewareModel> CoursewareContents { get { return Global.CoursewareModels; } }
        public CoursewareGlobal Global { get { return CoursewareGlobal.Instance; } }

    }
}
