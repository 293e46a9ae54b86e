using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DocumentsShow.Utils;
using Microsoft.Office.Interop.Word;
using Xunit;
using static Com.Zenvelin.DocumentsShow.Utils.WordExportPdfHelper;

namespace DocumentsShow.Tests
{
    /// <summary>
    /// WordExportPdfHelper over an open document. No Word runs here, so the document the helper would get from
    /// Documents.Open is a test double set into the helper; its export writes the asked PDF file and records the range.
    /// </summary>
    public class WordExportPdfHelperTests
    {
        private readonly string word = TestEnv.NewFile("a.docx", "PK\u0003\u0004");

        private WordExportPdfHelper OpenHelper(FakeDocument document)
        {
            var helper = new WordExportPdfHelper();
            typeof(WordExportPdfHelper).GetField("wordDocument", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(helper, document);
            typeof(WordExportPdfHelper).GetField("wordPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(helper, word);
            return helper;
        }

        private string CacheFile(string name)
        {
            string key = TestEnv.FileKey(word);
            return Path.Combine(Constants.BaseFolder, "Temp", "DocumentTemp", key, key + name);
        }

        [Fact]
        public void LongDocumentExportsThePagesChunkOfThree()
        {
            var document = new FakeDocument(10);
            var helper = OpenHelper(document);

            ExportForStepResultModel first = helper.ExportForStep(WdExportFormat.wdExportFormatPDF, 3);
            Assert.Equal(ExportForStepStates.ExportStepSuccess, first.ExportStepState);
            Assert.Equal(10, first.PageCount);
            Assert.Equal((4, 6), (first.StartPageIndex, first.EndPageIndex));
            Assert.Equal(CacheFile("(4_6).pdf"), first.ExportPath);
            Assert.Equal((WdExportRange.wdExportFromTo, 4, 6), document.Exported);
            Assert.True(File.Exists(first.ExportPath));

            // a page inside the same chunk reuses the exported file
            document.Exported = default;
            ExportForStepResultModel same = helper.ExportForStep(WdExportFormat.wdExportFormatPDF, 5);
            Assert.Equal((ExportForStepStates.ExportStepSuccess, 4, 6), (same.ExportStepState, same.StartPageIndex, same.EndPageIndex));
            Assert.Equal(first.ExportPath, same.ExportPath);
            Assert.Equal(default, document.Exported);

            // the last chunk may run past the last page
            ExportForStepResultModel last = helper.ExportForStep(WdExportFormat.wdExportFormatPDF, 9);
            Assert.Equal((10, 12), (last.StartPageIndex, last.EndPageIndex));
            Assert.Equal(CacheFile("(10_12).pdf"), last.ExportPath);
        }

        [Fact]
        public void ShortDocumentExportsWhole()
        {
            var document = new FakeDocument(3);
            ExportForStepResultModel all = OpenHelper(document).ExportForStep(WdExportFormat.wdExportFormatPDF, 1);

            Assert.Equal(ExportForStepStates.ExportAllSuccess, all.ExportStepState);
            Assert.Equal((1, 3), (all.StartPageIndex, all.EndPageIndex));
            Assert.Equal(CacheFile(".pdf"), all.ExportPath);
            Assert.Equal(WdExportRange.wdExportAllDocument, document.Exported.Range);
        }

        [Fact]
        public void FailedExportOrNoDocumentIsExportFail()
        {
            var document = new FakeDocument(10) { Fail = true };
            Assert.Equal(ExportForStepStates.ExportFail, OpenHelper(document).ExportForStep(WdExportFormat.wdExportFormatPDF, 0).ExportStepState);

            var closed = new WordExportPdfHelper();
            Assert.Equal(-1, closed.GetDocumentCount());
            Assert.Equal(ExportForStepStates.ExportFail, closed.ExportForStep(WdExportFormat.wdExportFormatPDF, 0).ExportStepState);
        }

        [Fact]
        public void FileKeyIsTheMd5OfPathAndTimes()
        {
            var helper = OpenHelper(new FakeDocument(1));
            Assert.Equal(TestEnv.FileKey(word), helper.GetFileMD5());

            // the content is not hashed: rewriting the same bytes later gives a new key once the document is reopened
            string before = helper.GetFileMD5();
            File.SetLastWriteTime(word, DateTime.Now.AddMinutes(1));
            Assert.Equal(before, helper.GetFileMD5());
            helper.CloseDocument();
            typeof(WordExportPdfHelper).GetField("wordPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(helper, word);
            Assert.NotEqual(before, helper.GetFileMD5());
            Assert.Equal(TestEnv.FileKey(word), helper.GetFileMD5());
        }

        /// <summary>
        /// An open Word document with a page count; its export writes the target file
        /// </summary>
        public class FakeDocument : Document, Microsoft.Office.Interop.Word.Window, Panes, Pane, Pages
        {
            private readonly int pages;
            public bool Fail;
            public (WdExportRange Range, int From, int To) Exported;

            public FakeDocument(int pages)
            {
                this.pages = pages;
            }

            public Microsoft.Office.Interop.Word.Window ActiveWindow => this;
            Panes Microsoft.Office.Interop.Word.Window.Panes => this;
            int Panes.Count => 1;
            Pane Panes.this[int index] => this;
            Pages Pane.Pages => this;
            int Pages.Count => pages;
            Page Pages.this[int index] => null;
            IEnumerator IEnumerable.GetEnumerator() => new object[0].GetEnumerator();

            public int ComputeStatistics(WdStatistic statistic, ref object includeFootnotesAndEndnotes) => pages;

            public void ExportAsFixedFormat(string outputFileName, WdExportFormat exportFormat, bool openAfterExport,
                WdExportOptimizeFor optimizeFor, WdExportRange range, int from, int to, WdExportItem item,
                bool includeDocProps, bool keepIRM, WdExportCreateBookmarks createBookmarks, bool docStructureTags,
                bool bitmapMissingFonts, bool useISO19005_1, ref object fixedFormatExtClassPtr)
            {
                if (Fail)
                {
                    throw new IOException("export failed");
                }
                Exported = (range, from, to);
                File.WriteAllText(outputFileName, "%PDF-1.4\n");
            }

            public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
            {
            }
        }
    }
}
