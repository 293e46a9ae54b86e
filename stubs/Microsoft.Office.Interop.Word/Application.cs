// Plain stand-in for the Word interop (Office is a host and is not served): the application, its documents and the
// document members that 037's WordExportPdfHelper and ApplicationClassProvider call. No Word runs behind it.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Word automation server. The stand-in has none to start, so construction fails like a machine without Word.
    /// </summary>
    public class ApplicationClass
    {
        public ApplicationClass()
        {
            throw new COMException("Word automation server is not available (stand-in)");
        }

        public Documents Documents { get; }

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }

    public interface Documents
    {
        Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform);

        Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible);
    }

    public interface Document
    {
        Window ActiveWindow { get; }

        int ComputeStatistics(WdStatistic Statistic, ref object IncludeFootnotesAndEndnotes);

        void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport,
            WdExportOptimizeFor OptimizeFor, WdExportRange Range, int From, int To, WdExportItem Item,
            bool IncludeDocProps, bool KeepIRM, WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags,
            bool BitmapMissingFonts, bool UseISO19005_1, ref object FixedFormatExtClassPtr);

        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public interface Window
    {
        Panes Panes { get; }
    }

    /// <summary>
    /// Panes of a window; the indexer is 1-based as in Word.
    /// </summary>
    public interface Panes
    {
        int Count { get; }

        Pane this[int Index] { get; }
    }
}
