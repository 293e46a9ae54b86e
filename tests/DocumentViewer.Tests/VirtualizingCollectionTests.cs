using Com.Zenvelin.DocumentViewer.Virtuallizing;
using Xunit;

// Under Mono, two classes loading Com.Zenvelin.DocumentViewer at once now and then lose its pdfium dllmap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DocumentViewer.Tests
{
    public class VirtualizingCollectionTests
    {
        // Find 51: a block outside the render range that was never created reads as null, as inside the range.
        [Fact]
        public void IndexOutsideTheRenderRangeWithNoBlock_ReadsAsNull()
        {
            var collection = new VirtualizingCollection(null, 1);
            collection.SetRenderRange(0, 0);
            Assert.Null(collection[3]);
        }
    }
}
