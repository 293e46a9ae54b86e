using System.Collections.Generic;
using System.Linq;
using Com.Zenvelin.Courseware.ViewModels;
using Xunit;

namespace Courseware.Tests
{
    public class CoursewareModelTests
    {
        /// <summary>
        /// 23 items at 10 a page: pages of 10, 10 and 3; GoNext stops at the last page, GoPrePrevious at the first.
        /// </summary>
        [Fact]
        public void PageInfo_PagesThroughTheList()
        {
            var paging = new PageInfo<int>(Enumerable.Range(0, 23).ToList(), 10);

            Assert.Equal(3, paging.PageCount);
            Assert.Equal(Enumerable.Range(0, 10), paging.GetPageData(JumpOperation.GoHome));
            Assert.Equal(Enumerable.Range(10, 10), paging.GetPageData(JumpOperation.GoNext));
            Assert.Equal(new[] { 20, 21, 22 }, paging.GetPageData(JumpOperation.GoNext));
            Assert.Equal(new[] { 20, 21, 22 }, paging.GetPageData(JumpOperation.GoNext));
            Assert.Equal(3, paging.CurrentIndex);
            Assert.Equal(Enumerable.Range(10, 10), paging.GetPageData(JumpOperation.GoPrePrevious));
            Assert.Equal(Enumerable.Range(0, 10), paging.GetPageData(JumpOperation.GoPrePrevious));
            Assert.Equal(Enumerable.Range(0, 10), paging.GetPageData(JumpOperation.GoPrePrevious));
            Assert.Equal(new[] { 20, 21, 22 }, paging.GetPageData(JumpOperation.GoEnd));
        }

        /// <summary>
        /// A larger page size caps the kept index at the new page count; an empty list gives no pages and no items.
        /// </summary>
        [Fact]
        public void PageInfo_ShrinkingAndEmptyLists()
        {
            var paging = new PageInfo<int>(Enumerable.Range(0, 23).ToList(), 10);
            paging.GetPageData(JumpOperation.GoEnd);
            paging.SetPageSize(20);
            Assert.Equal(new[] { 20, 21, 22 }, paging.GetPageData((JumpOperation)(-1)));
            Assert.Equal(2, paging.CurrentIndex);

            var empty = new PageInfo<int>(new List<int>(), 10);
            Assert.Equal(0, empty.PageCount);
            Assert.Empty(empty.GetPageData(JumpOperation.GoHome));
            Assert.Empty(empty.GetPageData(JumpOperation.GoEnd));
        }

        /// <summary>
        /// The stored extension picks the type as written (no lower-casing); anything unlisted counts as a document.
        /// </summary>
        [Theory]
        [InlineData(".pptx", SourceType.课件)]
        [InlineData(".pdf", SourceType.文档)]
        [InlineData(".jpg", SourceType.图片)]
        [InlineData(".mp3", SourceType.音频)]
        [InlineData(".mp4", SourceType.视频)]
        [InlineData(".zip", SourceType.文档)]
        [InlineData(".PPTX", SourceType.文档)]
        [InlineData(null, SourceType.文档)]
        public void ExtensionType_MapsTheExtension(string extension, SourceType expected)
        {
            Assert.Equal(expected, new CoursewareModel { FileExt = extension }.ExtensionType);
        }
    }
}
