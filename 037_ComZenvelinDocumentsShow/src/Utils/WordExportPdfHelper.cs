/*
 * Opens a Word document through Office interop and exports it to PDF, either whole or in
 * three-page chunks that are kept in a temp folder. OpenDocument must run first, because it fills
 * wordDocument and wordPath, which the page count, hash, temp-folder and export methods read and
 * cache. ExportForStep picks the chunk for a page and names the output file after a hash of the
 * document's path and timestamps. It calls Export only when that file does not exist yet.
 * CloseDocument closes the document and clears every cache, so the next file starts fresh.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Word;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.DocumentsShow.Utils
{
    /// <summary>
    /// The class of Helper of this WordExportPdfHelper
    /// <para>类描述：WordExportPdfHelper的帮助类</para>
    /// </summary>
    public class WordExportPdfHelper
    {
        /// <summary>
        /// Number of pages per chunk in ExportForStep. A document with this many pages or fewer is
        /// exported as a single file.
        /// </summary>
        private int wordExportRange = 3;
        private string documentTempPath = Path.Combine(Constants.BaseFolder, "Temp", "DocumentTemp");
        /// <summary>
        /// Set to true only while the Word application is obtained and Documents.Open runs inside
        /// OpenDocument.
        /// </summary>
        public bool IsOpeningWord;
        /// <summary>
        /// Cached page count. A value of -1 means it has not been computed yet, and CloseDocument
        /// puts it back to -1.
        /// </summary>
        private int pageCount = -1;
        private Document? wordDocument;
        private string wordPath = string.Empty;
        /// <summary>
        /// Cached hash text. It stays empty until GetFileMD5 computes it and is cleared by
        /// CloseDocument.
        /// </summary>
        private string fileMd5 = string.Empty;
        private string wordToPdfTempDirectory = string.Empty;
        /// <summary>
        /// Set while Export runs. Another Export call during that time returns null, and
        /// ExportForStep waits on this flag before it exports.
        /// </summary>
        private bool isExport;
        /// <summary>
        /// Timer that brings Office or WPS dialogs to the front while a document is opening. It is
        /// null when no timer is armed.
        /// </summary>
        private System.Timers.Timer? setForegroundTimer;

        public WordExportPdfHelper()
        {
            try
            {
                // Housekeeping at construction: each per-document folder under the temp path that
                // was last written more than a day ago is deleted with all its contents. Errors
                // here are only logged.
                DirectoryInfo dirInfo = new DirectoryInfo(documentTempPath);
                if (dirInfo.Exists)
                {
                    foreach (DirectoryInfo dir in dirInfo.GetDirectories().ToList())
                    {
                        if (dir.LastWriteTime < DateTime.Now.AddDays(-1))
                        {
                            Directory.Delete(dir.FullName, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("WordExportPdfHelper Delete Old Directory Error: " + ex);
            }
        }

        /// <summary>
        ///  打开Document 文档
        /// </summary>
        /// <param name="sourcePath">WordPathh</param>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public OpenWordResults OpenDocument(string sourcePath, string? password = "")
        {
            // A null or empty password is replaced with a single space before it is passed to
            // Word.
            if (string.IsNullOrEmpty(password)) { password = " "; }
            wordPath = sourcePath;
            StopSetForegroundTimer();
            // While Open blocks, this timer, set up through BasicUtil.SetTimers with 6000 ms, asks
            // WpsOfficeHelper to bring any Office or WPS dialog to the front and make it topmost.
            // That keeps a prompt raised during opening visible. The finally block stops the timer
            // on every exit path.
            setForegroundTimer = BasicUtil.SetTimers(new Action(() =>
            {
                WpsOfficeHelper.Instance.CheckOfficeWpsMessageboxAndSetForeground();
            }), 6000, true);
            try
            {
                ApplicationClass? wordApplication = ApplicationClassProvider.Instance.GetWordApplicationClass();
                // Without a Word application no document can be opened, so CloseDocument resets
                // the state before Fail is returned.
                if (wordApplication == null)
                {
                    CloseDocument();
                    return OpenWordResults.Fail;
                }
                IsOpeningWord = true;
                object oMissing = System.Reflection.Missing.Value;
                object oFalse = false;
                object oTrue = true;
                object isConfirmationDialogs = false;
                object isReadOnly = false;
                object isRecentfiles = true;

                wordDocument = null;
                object fileName = sourcePath;
                object passWord = password!;

                // By position, these arguments open the file with ConfirmConversions false,
                // ReadOnly true, AddToRecentFiles false, the given password, Visible false,
                // OpenAndRepair false and NoEncodingDialog true.
                wordDocument = wordApplication.Documents.Open(ref fileName, ref oFalse, ref oTrue, ref isReadOnly, ref passWord,
                     ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                     ref isConfirmationDialogs, ref isReadOnly, ref oMissing, ref isRecentfiles, ref oMissing);
                OpenWordSuccessed?.Invoke(this, EventArgs.Empty);
                return OpenWordResults.Success;
            }
            catch (Exception ex)
            {
                // Any failure to open is logged, and the helper is reset through CloseDocument so
                // no half-opened state remains.
                LogUtil.Log.Error(string.Format("WordExportPdfHelper OpenDocument:{0}: Error: {1}", sourcePath, ex));
                CloseDocument();
                return OpenWordResults.Fail;
            }
            finally
            {
                StopSetForegroundTimer();
                IsOpeningWord = false;
            }
        }

        /// <summary>
        ///  获取文档总数
        /// </summary>
        /// <returns></returns>
        public int GetDocumentCount()
        {
            try
            {
                // A return of -1 means no document is open. A cached count is returned without
                // asking Word again.
                if (wordDocument == null) { return -1; }
                if (pageCount != -1) { return pageCount; }

                try
                {
                    // Word's Panes and Pages collections are 1-based, so Panes[1] is the first
                    // pane. If this check fails without throwing, pageCount stays -1 and -1 is
                    // returned.
                    if (wordDocument != null && wordDocument.ActiveWindow != null && wordDocument.ActiveWindow.Panes.Count > 0 && wordDocument.ActiveWindow.Panes[1].Pages != null)
                    {
                        pageCount = wordDocument.ActiveWindow.Panes[1].Pages.Count;
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error(ex);
                    // Used when reading the pane's pages throws: Word computes the page statistic
                    // for the whole document instead.
                    WdStatistic statistic = WdStatistic.wdStatisticPages;
                    object oMissing = System.Type.Missing;
                    pageCount = wordDocument.ComputeStatistics(statistic, ref oMissing);
                    LogUtil.Log.Debug(string.Format("wordDocument.ComputeStatistics:{0}", pageCount));
                }
                return pageCount;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("WordExportPdfHelper GetDocumentCount Error: " + ex);
                return -1;
            }
        }

        /// <summary>
        /// 获取文件MD5
        /// </summary>
        /// <returns></returns>
        public string GetFileMD5()
        {
            // The hash is built only when none is cached and the source file exists. Otherwise the
            // current cached value is returned unchanged.
            if (string.IsNullOrEmpty(fileMd5) && File.Exists(wordPath))
            {
                FileInfo fileInfo = new FileInfo(wordPath);
                // The input is the path plus the creation and last-write times to the millisecond,
                // not the file's content. So a file at the same path keeps the same key until it
                // is modified or recreated.
                string source = wordPath + fileInfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss:fff") + fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss:fff");
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] result = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(source));

                System.Text.StringBuilder resultStr = new System.Text.StringBuilder();
                for (int i = 0; i < result.Length; i++)
                {
                    // Each byte becomes two lowercase hex digits, which gives a 32-character
                    // string for the 16-byte MD5 digest.
                    resultStr.Append(result[i].ToString("x2"));
                }
                fileMd5 = resultStr.ToString();
            }
            return fileMd5;
        }

        /// <summary>
        /// Returns the per-document output folder under the temp path, named by GetFileMD5. The
        /// folder is created on first use and cached until CloseDocument.
        /// </summary>
        public string GetWordToPdfTempDirectory()
        {
            if (string.IsNullOrEmpty(wordToPdfTempDirectory))
            {
                string fileMd5 = GetFileMD5();
                wordToPdfTempDirectory = Path.Combine(documentTempPath, fileMd5);
                if (!Directory.Exists(wordToPdfTempDirectory))
                {
                    Directory.CreateDirectory(wordToPdfTempDirectory);
                }
            }
            return wordToPdfTempDirectory;
        }

        /// <summary>
        ///  导出Pdf 
        /// </summary>
        /// <param name="targetPath"></param>
        /// <param name="exportFormat"></param>
        /// <param name="paramStartPage"></param>
        /// <param name="paramEndPage"></param>
        /// <returns></returns>
        public bool? Export(string targetPath,
            WdExportFormat exportFormat, int paramStartPage = 0, int paramEndPage = 0)
        {
            // Guards against re-entry: while one export runs, another call returns null, which
            // ExportForStep treats as neither success nor failure.
            if (isExport) { return null; }
            isExport = true;
            try
            {
                // A target file that already exists counts as already exported, so it is not
                // written again.
                if (File.Exists(targetPath)) { return true; }
                if (wordDocument != null)
                {
                    object oMissing = System.Reflection.Missing.Value;
                    WdExportRange wdExportRange = WdExportRange.wdExportAllDocument;
                    // Any start page above zero switches Word to the From-To range using both page
                    // numbers. Otherwise the whole document is exported.
                    if (paramStartPage > 0) { wdExportRange = WdExportRange.wdExportFromTo; }
                    // By position, these arguments mean: do not open after export, optimize for
                    // print, use the chosen range and pages, export document content only, include
                    // document properties and IRM, create bookmarks from Word bookmarks, add
                    // structure tags, bitmap missing fonts, and do not use PDF/A.
                    wordDocument.ExportAsFixedFormat(
                    targetPath, exportFormat,
                    false,
                    WdExportOptimizeFor.wdExportOptimizeForPrint,
                    wdExportRange, paramStartPage, paramEndPage,
                    WdExportItem.wdExportDocumentContent,
                    true, true,
                    WdExportCreateBookmarks.wdExportCreateWordBookmarks,
                    true, true, false,
                    ref oMissing
                    );
                    return true;
                }
                // With no open document nothing is written and false is returned.
                return false;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(string.Format("WordExportPdfHelper ExportPDF:{0}-{1} Error: {2}", paramStartPage,
                    paramEndPage, ex));
                return false;
            }
            finally
            {
                isExport = false;
            }
        }
        /// <summary>
        ///  分批导出Pdf
        /// </summary>
        /// <param name="exportFormat"></param>
        /// <param name="pageIndex">页码</param>
        public ExportForStepResultModel ExportForStep(WdExportFormat exportFormat, int pageIndex)
        {
            var exportForStepResult = new ExportForStepResultModel();
            // The state starts as ExportFail, so a null result from Export leaves it at failure.
            exportForStepResult.ExportStepState = ExportForStepStates.ExportFail;
            exportForStepResult.PageCount = GetDocumentCount();
            if (exportForStepResult.PageCount > wordExportRange)
            {
                int startPage, endPage, j;
                startPage = 0; endPage = 0;
                // Chunk selection with a chunk size of 3: pageIndex 4 gives j = 1 and pages 4 to
                // 6, and pageIndex 0 gives 1 to 3. An exact multiple such as 6 takes the first
                // branch and gives 7 to 9. With 10 pages, pageIndex 9 gives 10 to 12.
                j = pageIndex / wordExportRange;
                if (pageIndex % wordExportRange == 0)
                {
                    startPage = (pageIndex) + 1;
                    endPage = (pageIndex) + wordExportRange;
                }
                else
                {
                    startPage = (j) * wordExportRange + 1;
                    endPage = (j) * wordExportRange + wordExportRange;
                }
                string temp = GetWordToPdfTempDirectory();
                string md5 = GetFileMD5();
                // Chunk files are named hash(start_end).pdf in the per-document folder, so a chunk
                // already on disk is reported as success without calling Word.
                exportForStepResult.ExportPath = Path.Combine(temp, md5 + string.Format("({0}_{1}).pdf", startPage, endPage));
                exportForStepResult.StartPageIndex = startPage;
                exportForStepResult.EndPageIndex = endPage;
                if (!File.Exists(exportForStepResult.ExportPath))
                {
                    // Busy-waits on the shared isExport flag so Export does not reject this call
                    // with null. Export then sets the flag again for its own run.
                    while (isExport)
                    {
                        Thread.Sleep(10);
                    }
                    var result = Export(exportForStepResult.ExportPath, exportFormat, startPage, endPage);
                    if (result == true)
                    {
                        exportForStepResult.ExportStepState = ExportForStepStates.ExportStepSuccess;
                    }
                    else if (result == false)
                    {
                        exportForStepResult.ExportStepState = ExportForStepStates.ExportFail;
                    }
                }
                else
                {
                    exportForStepResult.ExportStepState = ExportForStepStates.ExportStepSuccess;
                }
            }
            else
            {
                // Page counts of three or fewer, including -1 from GetDocumentCount, take this
                // path. The whole document goes to one hash-named file and ExportAllSuccess is
                // reported.
                string temp = GetWordToPdfTempDirectory();
                string md5 = GetFileMD5();
                exportForStepResult.ExportPath = Path.Combine(temp, md5 + ".pdf");
                exportForStepResult.StartPageIndex = 1;
                // Here EndPageIndex is the full page count, as returned by GetDocumentCount.
                exportForStepResult.EndPageIndex = exportForStepResult.PageCount;
                if (!File.Exists(exportForStepResult.ExportPath))
                {
                    while (isExport)
                    {
                        Thread.Sleep(10);
                    }
                    var resultAll = Export(exportForStepResult.ExportPath, exportFormat);
                    if (resultAll == true)
                    {
                        exportForStepResult.ExportStepState = ExportForStepStates.ExportAllSuccess;
                    }
                    else if (resultAll == false)
                    {
                        exportForStepResult.ExportStepState = ExportForStepStates.ExportFail;
                    }
                }
                else
                {
                    exportForStepResult.ExportStepState = ExportForStepStates.ExportAllSuccess;
                }
            }

            return exportForStepResult;
        }

        /// <summary>
        ///  关闭 Document 
        /// </summary>
        public void CloseDocument()
        {
            try
            {
                object oMissing = System.Reflection.Missing.Value;
                // Closing without saving means no save prompt is raised and the source file is
                // left as it was.
                object doNotSave = WdSaveOptions.wdDoNotSaveChanges;
                if (wordDocument != null)
                {
                    try
                    {
                        wordDocument.Close(ref doNotSave, ref oMissing, ref oMissing);
                    }
                    catch (Exception ex)
                    {
                        // A failed close is only written to the console, and the reference is
                        // dropped either way.
                        Console.WriteLine("WordExportPdfHelper Close wordDocument Error: " + ex);
                    }
                    wordDocument = null;
                }
                // Clearing these caches makes the next OpenDocument recompute the page count, hash
                // and temp folder for the new file.
                pageCount = -1;
                wordPath = string.Empty;
                fileMd5 = string.Empty;
                wordToPdfTempDirectory = string.Empty;
                StopSetForegroundTimer();

            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("WordExportPdfHelper GetDocumentCount Error: " + ex);
            }
        }

        /// <summary>
        /// Stops, closes and disposes the dialog timer, then drops the reference. It does nothing
        /// when no timer exists.
        /// </summary>
        private void StopSetForegroundTimer()
        {
            if (setForegroundTimer != null)
            {
                setForegroundTimer.Stop();
                setForegroundTimer.Close();
                setForegroundTimer.Dispose();
                setForegroundTimer = null;

            }
        }
        #region 定义自定义Event

        public event EventHandler<PasswordRequiredEventArgs>? PasswordRequired;
        public event EventHandler? OpenWordSuccessed;


        #endregion

        #region 定义ENum和Class

        /// <summary>
        /// 依赖用户输入Password的Event
        /// </summary>
        public class PasswordRequiredEventArgs : EventArgs
        {
            public bool Cancel { get; set; }
            /// <summary>
            /// The default is a single space, the same value OpenDocument passes in place of an
            /// empty password.
            /// </summary>
            public string Password { get; set; } = " ";
        }

        /// <summary>
        ///  分批导出状态 enum
        /// </summary>
        public enum ExportForStepStates
        {
            ExportAllSuccess, ExportStepSuccess, ExportFail
        }

        /// <summary>
        ///  Word 打开状态  Enums
        /// </summary>
        public enum OpenWordResults
        {
            Success, CancelInputPasswrod, Broken, Fail
        }

        /// <summary>
        /// 分批导出结果 Class
        /// </summary>
        public class ExportForStepResultModel
        {
            public ExportForStepResultModel(){}

            public ExportForStepStates ExportStepState { get; set; }
            public string? ExportPath { get; set; }
            public int StartPageIndex { get; set; }
            public int EndPageIndex { get; set; }
            public int PageCount { get; set; }

            public override string ToString()
            {
                return string.Format("ExportStepState:{0}, ExportPath:{1}, StartPageIndex:{2}, EndPageIndex:{3}, PageCount:{4}", ExportStepState, ExportPath, StartPageIndex, EndPageIndex, PageCount);
            }
        }

        #endregion
    }
}
