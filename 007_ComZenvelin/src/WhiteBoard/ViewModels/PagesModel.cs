/*
 * View model for a paged thumbnail list. It keeps pages, a lazily built copy of
 * FileContent.SlidePages, marked with the selected pages and optionally followed by an empty "add
 * page" entry. It also keeps showPages, a sliding window of that copy with RowItem+1 rows of
 * ColItem pages starting at rowIndex. Changes to the source collection are mirrored into the copy,
 * or the copy is discarded and rebuilt on the next CurPages read. ScrollToLine moves the window,
 * pads the layout with margins and refills showPages. ListIndex maps SelectIndex into the window.
 */
using Com.Zenvelin.MateFiles.Pages;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Com.Zenvelin.WhiteBoard.ViewModels
{
    public class PagesModel : NotifyObject
    {
        private bool isEnterSpecilWord = false;

        public bool IsEnterSpecilWord
        {
            get
            {
                return isEnterSpecilWord;
            }
            set
            {
                isEnterSpecilWord = value;
                RaisePropertyChanged("IsEnterSpecilWord");
            }
        }
        private FileContent fileContent;
        private SlidePages pages;
        public FileContent FileContent
        {
            get
            {
                return fileContent;
            }
            // Assigning a different FileContent moves the CollectionChanged handler to the new
            // collection, drops the cached copy and window, and rebuilds at once. Assigning the
            // same instance does nothing.
            set
            {
                if (fileContent != value)
                {
                    if (fileContent != null)
                    {
                        fileContent.SlidePages.CollectionChanged -= SlidePages_CollectionChanged;
                    }
                    fileContent = value;
                    pages = null;
                    showPages.Clear();
                    if (fileContent != null)
                    {
                        fileContent.SlidePages.CollectionChanged += SlidePages_CollectionChanged;
                    }
                    UpdateCurPages();
                }
            }
        }

        /// <summary>
        /// Rebuilds only when pages is null and a FileContent exists. pages is assigned before
        /// OnSlidePagesChanged reads CurPages, so that call does not rebuild again.
        /// </summary>
        private void UpdateCurPages()
        {
            if (pages == null)
            {
                if (FileContent == null)
                {
                    return;
                }
                pages = new SlidePages(FileContent.SlidePages);
                // The trailing SlidePage.Empty is the add-page entry. It counts in CurPages.Count
                // and so affects TotalRows and the window.
                if (CanAddPage)
                {
                    pages.Add(SlidePage.Empty);
                }
                // Pages in the copy whose Id matches an entry in SelectPages are marked selected.
                foreach (SlidePage selectPage in SelectPages)
                {
                    foreach (SlidePage page in pages)
                    {
                        if (selectPage.Id == page.Id)
                        {
                            page.IsSelected = true;
                            break;
                        }
                    }
                }
                OnSlidePagesChanged();
            }
        }

        /// <summary>
        /// Reading this may trigger a rebuild. It never returns null: when no file is loaded, a new
        /// empty SlidePages is returned each time.
        /// </summary>
        public SlidePages CurPages
        {
            get
            {
                UpdateCurPages();
                if (pages == null)
                {
                    return new SlidePages();
                }
                return pages;
            }
        }

        public SlidePages ShowPages
        {
            get
            {
                // Every read raises a ListIndex change so bound views re-evaluate the selection
                // offset alongside the window.
                RaisePropertyChanged("ListIndex");
                return showPages;
            }
            set
            {
                showPages = value;
            }
        }

        private bool canAddPage = true;
        public bool CanAddPage
        {
            get
            {
                // In selection mode no add-page entry is shown, whatever the stored flag is.
                return canAddPage && !IsSelected;
            }
            set
            {
                if (canAddPage != value)
                {
                    pages = null;
                    canAddPage = value;
                    RaisePropertyChanged("CurPages");
                    // FileContent is set to null and back because its setter ignores an unchanged
                    // value. The round trip forces unhook, rehook, clearing and rebuilding with
                    // the new CanAddPage.
                    FileContent fileContent = this.fileContent;
                    FileContent = null;
                    FileContent = fileContent;
                    RaisePropertyChanged("CanAddPage");
                }
            }
        }

        private bool isSelected = false;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    RaisePropertyChanged("IsSelected");
                    // The add-page entry depends on IsSelected only while the stored flag is true,
                    // so only then is the copy dropped; it is rebuilt when bindings reread
                    // CurPages.
                    if (canAddPage)
                    {
                        pages = null;
                        showPages.Clear();
                        RaisePropertyChanged("CurPages");
                    }
                }
            }
        }

        private int selectIndex = 0;
        private int selectCount;

        public int SelectCount
        {
            get { return selectCount; }
            set
            {
                selectCount = value;
                RaisePropertyChanged("SelectCount");
            }
        }

        private List<SlidePage> selectPages = new List<SlidePage>();
        public List<SlidePage> SelectPages
        {
            get { return selectPages; }
            set { selectPages = value; }
        }

        public Thickness WrapMargin
        {
            get { return wrapMargin; }
            set
            {
                wrapMargin = value;
                RaisePropertyChanged("WrapMargin");
            }
        }
        private Thickness wrapMargin = new Thickness(0);

        public int SelectIndex
        {
            get
            {
                return selectIndex;
            }
            set
            {
                selectIndex = value;
                RaisePropertyChanged("ListIndex");
            }
        }

        private int rowIndex = 0;
        public int ListIndex
        {
            get
            {
                // Position of the selected page inside showPages, held at -1 or above. Example:
                // SelectIndex 2 with the window starting at 4 gives -2, returned as -1.
                return System.Math.Max(-1, selectIndex - showIndex);
            }
            set
            {

            }
        }

        private int colItem = 0;
        public int ColItem
        {
            get { return colItem; }
            set
            {
                colItem = value;
                OnSlidePagesChanged();
            }
        }

        private int rowItem = 0;
        public int RowItem
        {
            get { return rowItem; }
            set
            {
                rowItem = value;
                OnSlidePagesChanged();
            }
        }

        private int showIndex = 0;
        public int ShowIndex
        {
            get
            {
                return showIndex;
            }
        }

        private Visibility listViewVisibility;
        public Visibility ListViewVisibility
        {
            get { return listViewVisibility; }
            set
            {
                listViewVisibility = value;
                RaisePropertyChanged("ListViewVisibility");
            }
        }

        private SlidePages showPages = new SlidePages();

        /// <summary>
        /// Rows needed for all pages, rounded up: 9 pages with ColItem 4 give 3. When ColItem is 0,
        /// the result is 0.
        /// </summary>
        private int TotalRows
        {
            get
            {
                if (ColItem > 0)
                {
                    return (int)System.Math.Ceiling((double)CurPages.Count / colItem);
                }
                return 0;
            }
        }

        public void ScrollToLine(int rowIndex)
        {
            if (CurPages == null)
            {
                return;
            }
            // When fewer pages exist than the RowItem*ColItem grid holds, no scrolling happens:
            // margins are cleared and the window starts at row 0.
            if (CurPages.Count < (RowItem * ColItem))
            {
                WrapMargin = new Thickness(0);
                this.rowIndex = 0;
            }
            else
            {
                this.rowIndex = rowIndex;
                // Example with 20 pages, ColItem 4 and RowItem 2: TotalRows is 5, so rowIndex 1
                // gives top 163 and bottom 163*(5-2-1-1)=163. Negative values are clamped to 0.
                int iTop = 163 * rowIndex;
                int iBottom = 163 * (TotalRows - RowItem - rowIndex - 1);
                WrapMargin = new Thickness(0, System.Math.Max(iTop, 0), 0, System.Math.Max(iBottom, 0));
            }
            OnSlidePagesChanged();
            RaisePropertyChanged("ListIndex");
        }

        /// <summary>
        /// Rather than rebuilding, the window is moved step by step. Moving forward removes leading
        /// items, moving back inserts earlier pages at the front and drops items from the end, and
        /// any remaining space is filled from CurPages. Example with ColItem 4 and RowItem 2:
        /// iCount is 12, and scrolling from row 0 to row 1 removes 4 items, then appends pages 12
        /// to 15.
        /// </summary>
        private void OnSlidePagesChanged()
        {
            int iIndex = rowIndex * ColItem;
            int iCount = (RowItem + 1) * ColItem;
            // When the grid size is zero or there are no pages, the window is emptied and
            // showIndex keeps its old value.
            if (iCount == 0 || CurPages.Count == 0)
            {
                showPages.Clear();
                RaisePropertyChanged("ShowPages");
                return;
            }
            lock (showPages)
            {
                if (iIndex > showIndex)
                {
                    for (int i = 0; i < iIndex - showIndex; i++)
                    {
                        if (showPages.Count < 1)
                        {
                            break;
                        }
                        showPages.RemoveAt(0);
                    }
                }
                else if (iIndex < showIndex)
                {
                    for (int i = showIndex - 1; i > iIndex - 1; i--)
                    {
                        // Pages past the end of CurPages are not inserted; this stops the backward
                        // shift early.
                        if (i > CurPages.Count - 1)
                        {
                            break;
                        }
                        showPages.Insert(0, CurPages[i]);
                        showPages.RemoveAt(showPages.Count - 1);
                    }
                }
                if (showPages.Count < iCount)
                {
                    for (int i = showPages.Count; i < iCount; i++)
                    {
                        // Filling stops at the last page, so near the end the window can hold
                        // fewer than iCount items.
                        if ((iIndex + i) > CurPages.Count - 1)
                        {
                            break;
                        }
                        showPages.Add(CurPages[iIndex + i]);
                    }
                }
                // showIndex records where the window now starts; the next call measures its shift
                // from here, and ListIndex uses it.
                showIndex = iIndex;
            }
            RaisePropertyChanged("ShowPages");
        }

        /// <summary>
        /// When no copy exists, nothing is mirrored or refreshed, because the next CurPages read
        /// builds a fresh copy.
        /// </summary>
        private void SlidePages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (pages == null)
            {
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object item in e.NewItems)
                    {
                        // Each new item is inserted at NewStartingIndex. Because the copy may end
                        // with the add-page entry, positions are taken from the source event
                        // rather than appended.
                        pages.Insert(e.NewStartingIndex, item as SlidePage);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                    {
                        pages.Remove(item as SlidePage);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (object item in e.OldItems)
                    {
                        pages.Remove(item as SlidePage);
                    }
                    foreach (object item in e.NewItems)
                    {
                        pages.Insert(e.NewStartingIndex, item as SlidePage);
                    }
                    break;
                // After a Reset, the copy is dropped and rebuilt lazily on the next CurPages read.
                case NotifyCollectionChangedAction.Reset:
                    pages = null;
                    showPages.Clear();
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    pages = null;
                    break;
            }
            // For any incremental change, including a Move that left the copy as it was, the
            // window is cleared so ScrollToLine refills it from the updated copy.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    showPages.Clear();
                    break;

            }
            // When the sender's IsAddSlidePagesAndNotAddLastForPPTAndDoc flag is set, the window
            // is neither refilled nor announced.
            if (!(sender as SlidePages).IsAddSlidePagesAndNotAddLastForPPTAndDoc)
            {
                //正在在线插入数据时，暂时不走以下代码，不然会出现版面滚动
                if (fileContent == null || !fileContent.IsOnLineInserting)
                {
                    ScrollToLine(rowIndex);
                }
                RaisePropertyChanged("CurPages");
            }
        }
    }
}
