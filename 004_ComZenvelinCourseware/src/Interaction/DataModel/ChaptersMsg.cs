using System.Collections.Generic;

namespace Com.Zenvelin.Courseware.Interaction.DataModel
{
    /// <summary>
    /// 章节树的一个节点（/service-file/lib/chapters）；选中与展开状态与目录树双向绑定
    /// </summary>
    public class ChaptersMsg : NotifyObject
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public long ParentId { get; set; }

        public List<ChaptersMsg> Childs { get; set; } = new List<ChaptersMsg>();

        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set { Update(ref isSelected, value); }
        }

        private bool isExpanded;

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { Update(ref isExpanded, value); }
        }
    }
}
