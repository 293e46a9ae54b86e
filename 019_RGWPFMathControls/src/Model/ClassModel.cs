using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RG.WPF.Math.Controls.Model
{
    /// <summary>
    /// 网络画板资源分类（知识点树的一个节点），按 GetAssorts 应答的 response.content 解析
    /// </summary>
    public class ClassModel : INotifyPropertyChanged
    {
        private bool isSelected;

        public string Id { get; set; }
        public string Name { get; set; }
        public string Parent_id { get; set; }
        /// <summary>
        /// 1 表示有下级分类
        /// </summary>
        public int Is_parent { get; set; }
        /// <summary>
        /// 分类下的作品数
        /// </summary>
        public int Works_count { get; set; }
        public ObservableCollection<ClassModel> Childrens { get; set; }
        /// <summary>
        /// 树中的一级节点（知识点）
        /// </summary>
        public bool IsHeader { get; set; }

        /// <summary>
        /// 与 TreeViewItem.IsSelected 双向绑定
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 由分类应答建学段下的数学知识点树
        /// </summary>
        /// <param name="listClass">response.content 的分类列表</param>
        /// <param name="realGrade">学段：小学、初中、高中</param>
        public static ObservableCollection<ClassModel> GetMathTree(List<ClassModel> listClass, string realGrade)
        {
            ObservableCollection<ClassModel> Classmodels = new ObservableCollection<ClassModel>();
            foreach (ClassModel first in listClass)
            {
                // Only the path 知识点 → level → 数学 is kept. Below it, two
                // tree levels are shown: topics and their subtopics.
                if (first.Name == "知识点")
                {
                    foreach (ClassModel second in first.Childrens)
                    {
                        if (second.Name == realGrade)
                        {
                            foreach (ClassModel third in second.Childrens)
                            {
                                if (third.Name == "数学")
                                {
                                    foreach (ClassModel forth in third.Childrens)
                                    {
                                        // A node is kept only when it has children
                                        // (Is_parent == 1) and at least one work. Empty
                                        // branches never reach the tree.
                                        if (forth.Is_parent == 1 && forth.Works_count > 0)
                                        {
                                            var forthHeader = new ClassModel
                                            {
                                                Id = forth.Id,
                                                Is_parent = forth.Is_parent,
                                                Name = forth.Name,
                                                Parent_id = forth.Parent_id,
                                                Works_count = forth.Works_count,
                                                Childrens = forth.Childrens
                                            };
                                            // The header is a new copy, so clearing its children
                                            // below leaves the parsed model untouched.
                                            forthHeader.IsHeader = true;
                                            // Only filtered fifth-level nodes go under the
                                            // header; deeper levels are dropped.
                                            forthHeader.Childrens = new ObservableCollection<ClassModel>();
                                            Classmodels.Add(forthHeader);
                                            foreach (ClassModel fifth in forth.Childrens)
                                            {
                                                if (fifth.Is_parent == 1 && fifth.Works_count > 0)
                                                {
                                                    var fifthHeader = new ClassModel
                                                    {
                                                        Id = fifth.Id,
                                                        Is_parent = fifth.Is_parent,
                                                        Name = fifth.Name,
                                                        Parent_id = fifth.Parent_id,
                                                        Works_count = fifth.Works_count
                                                    };
                                                    forthHeader.Childrens.Add(fifthHeader);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return Classmodels;
        }
    }
}
