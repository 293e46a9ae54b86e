/*
 * Contract for an on-demand item source. FetchCount gives the total and FetchRange returns one T
 * covering count items from index. Page sizes, page settings and the image collection sit beside
 * them as settable properties.
 */
using System.Collections.Generic;
using System.Windows;
using Com.Zenvelin.DocumentViewer.Models;

namespace Com.Zenvelin.DocumentViewer.Virtuallizing
{
    /// <summary>
    /// 仿虚拟集合接口
    /// </summary>
    public interface IItemsProvider<T>
    {
        int FetchCount();
        /// <summary>
        /// Returns a single T rather than a list, so T must carry the whole requested range.
        /// </summary>
        T FetchRange(int index,int count);

        /// <summary>
        /// 页面大小
        /// </summary>
        List<Size> PageSizes { get; set; }

        /// <summary>
        /// 页面显示设置
        /// </summary>
        PdfPageSettings Settings { get; set; }

        VirtualizingCollection ImageInfos { get; set; }
    }
}
