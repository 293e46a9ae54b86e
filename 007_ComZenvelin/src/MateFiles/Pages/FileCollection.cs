/*
 * Observable list of FileContent objects whose InsertItem override passes every Add and Insert
 * straight to the base collection.
 */
namespace Com.Zenvelin.MateFiles.Pages
{
    using System.Collections.ObjectModel;

    public class FileCollection : ObservableCollection<FileContent>
    {
        #region 构造函数

        public FileCollection() {}

        #endregion

        protected override void InsertItem(int index, FileContent item)
        {
            base.InsertItem(index, item);
        }
    }
}
