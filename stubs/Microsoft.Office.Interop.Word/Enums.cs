// Plain stand-in for the Word interop's enums (not served): only the names that 037 passes to the export and close calls.
namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat
    {
        wdExportFormatPDF
    }

    public enum WdExportOptimizeFor
    {
        wdExportOptimizeForPrint
    }

    public enum WdExportRange
    {
        wdExportAllDocument,
        wdExportFromTo
    }

    public enum WdExportItem
    {
        wdExportDocumentContent
    }

    public enum WdExportCreateBookmarks
    {
        wdExportCreateWordBookmarks
    }

    public enum WdStatistic
    {
        wdStatisticPages
    }

    public enum WdSaveOptions
    {
        wdDoNotSaveChanges
    }
}
