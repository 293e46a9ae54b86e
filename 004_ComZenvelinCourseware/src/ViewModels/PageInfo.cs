/*
 * Splits a list into fixed-size pages and returns one page at a time, tracking a current page
 * number that starts at 1. The constructor or SetPageSize works out the page count, and
 * GetPageData moves the current page before slicing DataSource.
 */
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.Courseware.ViewModels
{
    public class PageInfo<T>
    {
        public List<T> DataSource;
        public PageInfo()
        {
            currentIndex = 1;
        }
        public PageInfo(List<T> dataSource, int pageSize)
             : this()
        {
            this.DataSource = dataSource;
            this.pageSize = pageSize;
            // This is ceiling division: 25 items with a page size of 10 give 2 + 1 = 3 pages. A
            // page size of 0 throws DivideByZeroException.
            this.pagecount = dataSource.Count / pageSize;
            this.pagecount += dataSource.Count % pageSize == 0 ? 0 : 1;
        }
        /// <summary>
        /// The current page is left unchanged here, and GetPageData clamps it if the page count
        /// shrank. DataSource must already be set, because the parameterless constructor leaves it
        /// null.
        /// </summary>
        public void SetPageSize(int pageSize)
        {
            this.pageSize = pageSize;
            this.pagecount = DataSource.Count / pageSize;
            this.pagecount += DataSource.Count % pageSize == 0 ? 0 : 1;
        }

        private int pageSize;
        private int pagecount;
        private int currentIndex;
        public int CurrentIndex { get { return currentIndex; } }
        public int PageCount { get { return pagecount; } }

        /// <summary>
        /// 取某页的内容
        /// </summary>
        /// <param name="jo"></param>
        /// <returns></returns>
        public List<T> GetPageData(JumpOperation jo)
        {

            // GoPrePrevious stops at page 1 and GoNext stops at the last page. Any other value
            // keeps the current page.
            switch (jo)
            {
                case JumpOperation.GoHome:
                    currentIndex = 1;
                    break;
                case JumpOperation.GoPrePrevious:
                    if (currentIndex > 1) currentIndex--;
                    break;
                case JumpOperation.GoNext:
                    if (currentIndex < pagecount) currentIndex++;
                    break;
                case JumpOperation.GoEnd:
                    currentIndex = pagecount;
                    break;
                default:
                    break;
            }
            List<T> returnValue = new List<T>();
            // An empty list gives a page count of 0, so the current page becomes 0.
            if (currentIndex > pagecount) currentIndex = pagecount;
            try
            {
                int picIndex = pageSize;
                if (pagecount == currentIndex)
                {
                    // Only the last page can be short. With 25 items and a page size of 10, page 3
                    // takes 25 % 10 = 5 items, indexes 20 to 24.
                    if (DataSource.Count % pageSize > 0) picIndex = DataSource.Count % pageSize;
                }
                if (DataSource != null)
                {
                    for (int i = 0; i < picIndex; i++)
                    {
                        // This stops the loop before reading past the end of DataSource.
                        if ((currentIndex - 1) * pageSize + i >= DataSource.Count) break;
                        returnValue.Add(DataSource[((currentIndex - 1) * pageSize + i)]);
                    }
                }
                return returnValue;
            }
            catch
            {
                // Whatever was gathered before the exception is returned, which is an empty list
                // when DataSource is empty.
                return returnValue;
            }
        }
    }
}
