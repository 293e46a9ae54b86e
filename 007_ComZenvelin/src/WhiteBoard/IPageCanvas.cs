using System.Windows;
using System.Windows.Ink;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MateFiles.Texts;

namespace Com.Zenvelin.WhiteBoard {
    /// <summary>
    /// 页面视图接口
    /// </summary>
    public interface IPageCanvas {
        /// <summary>
        /// 上一页
        /// </summary>
        void Pre();

        /// <summary>
        /// 下一页
        /// </summary>
        void Next();

        /// <summary>
        /// 增加一页
        /// </summary>
        /// <param name="index"></param>
        void AddPage(int index = -1);

        /// <summary>
        /// 跳转至页
        /// </summary>
        /// <param name="index"></param>
        void GotoPage(int index);

        /// <summary>
        /// 删除页
        /// </summary>
        /// <param name="index"></param>
        void DeletePages(params int[] index);
    }
}
