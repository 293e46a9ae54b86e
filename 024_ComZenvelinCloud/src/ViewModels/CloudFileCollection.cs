/*
 * Holds a list of cloud file entries that the UI can watch for changes, with queries for the
 * entries the user has selected or is dragging. Every query is re-run over the current items each
 * time it is read, so the answers follow the entries' IsSelect and IsDroping flags without any
 * cached state.
 */
using Com.Zenvelin.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.UIControl;
using System.Windows;
using System.Windows.Controls;
namespace Com.Zenvelin.Cloud.ViewModels
{
    /// <summary>
    /// 云端文件
    /// </summary>
    public class CloudFileCollection : ObservableCollection<CloudFileModel>
    {
        /// <summary>
        /// True while at least one entry has IsDroping set; false for an empty collection.
        /// </summary>
        public bool IsDroping { get { return this.Where(x => x.IsDroping).Any(); } }
        public bool IsSelecting { get { return this.Where(x => x.IsSelect).Any(); } }
        public IEnumerable<CloudFileModel> GetSelectModel
        {
            get
            {
               // The query runs lazily, so a caller that enumerates it twice may see different
               // items if selection changes in between.
               return  this.Where(selectModel => selectModel.IsSelect == true);
            }

        }

        /// <summary>
        /// 获取正在拖拽的对象
        /// </summary>
        public IEnumerable<CloudFileModel> GetDropingModel
        {
            get
            {
                return this.Where(selectModel => selectModel.IsDroping == true);
            }

        }

        public CloudFileCollection() { }
        public CloudFileCollection(IEnumerable<CloudFileModel> models) : base(models) { }
        /// <summary>
        /// Only hands the item on to the base insert, which adds it and raises the
        /// collection-changed notification as before.
        /// </summary>
        protected override void InsertItem(int index, CloudFileModel item)
        {
            base.InsertItem(index, item);
        }
    }
}
