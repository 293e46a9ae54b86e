/*
 * Loads thumbnails for a window of up to 20 pages starting at the current page and drops
 * thumbnails outside that window. StartLoadThums clears out-of-window entries, queues the
 * in-window pages that still lack an image, and starts a timer callback that drains the queue.
 * Each page is taken from a cached PNG on disk, rendered from the viewer's document, or exported
 * through WordExportPdfHelper and rendered from the exported PDF. The AlreadyLoadThums map in the
 * document info, where an empty string means unloaded, records what is shown. A generation counter
 * changed under the queue lock stops stale callbacks and retries.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.DocumentViewer.Controls;
using Com.Zenvelin.DocumentViewer.Models;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows.Threading;

namespace Com.Zenvelin.DocumentsShow.Utils
{
    public class ShowThumbnailsHelper
    {
        private WhiteBoardControl boardControl;
        private WordExportPdfHelper wordExportPdfHelper;
        private PDFViewer viewer;
        /// <summary>
        /// 加载缩率图序列
        /// </summary>
        private Queue<int> loadThumsPageIndexs = new Queue<int>();
        /// <summary>
        /// The queue object is also the lock that guards the queue, loadGeneration and the timer
        /// checks inside the callback.
        /// </summary>
        private System.Timers.Timer thumsTimer;
        /// <summary>
        /// Incremented each time a timer is started. A callback or retry whose captured value
        /// differs belongs to an older load and does nothing.
        /// </summary>
        private int loadGeneration;

        private string documentPath = string.Empty;
        public ShowThumbnailsHelper(WhiteBoardControl boardControl, WordExportPdfHelper wordExportPdfHelper, PDFViewer viewer) 
        {
            this.boardControl = boardControl;
            this.wordExportPdfHelper= wordExportPdfHelper;
            this.viewer = viewer;
        }

        public void StartLoadThums(int pageIndex, string docPath)
        {
            var pdfInfo = DocumentShowHelper.Instance.GetDocumentInfo(docPath);
            documentPath = docPath;
            if (pdfInfo.AlreadyLoadThums == null)
            { 
                pdfInfo.AlreadyLoadThums = new Dictionary<int, string>();
            }
            // Any running timer is stopped first. Setting it to null also makes its callback
            // return at its next check.
            if (thumsTimer != null) 
            {
                thumsTimer.Stop();
                thumsTimer.Dispose();
                thumsTimer = null;
            }
            if (viewer.Document == null)
            {
                Com.Zenvelin.Utils.LogUtil.Log.Debug("StartLoadThums viewer.Document == null Return");
                return;
            }
            var pageCount = viewer.Document.PageCount;
            int showStartIndex = pageIndex;
            // The window is [pageIndex, pageIndex + 20), capped at the page count. For example,
            // pageIndex 5 with 12 pages gives pages 5 to 11.
            int showEndIndex = Math.Min(pageIndex + 20, pageCount);
            // 先清除当前显示外所以缩率图
            RemoveThumbnails(pdfInfo, showStartIndex, showEndIndex);
            // 从当前页，加载当前页为起点的指定窗口的缩率图
            LoadShowThumbnailsIndexs(pdfInfo, showStartIndex, showEndIndex);

            // When every page in the window is already loaded, no timer is started.
            if (loadThumsPageIndexs.Count <= 0) 
            {
                Com.Zenvelin.Utils.LogUtil.Log.Debug("StartLoadThums loadThumsPageIndexs.Count <= 0 Return");
                return;
            }
            StartLoadThumbnailsTimer(pdfInfo);
        }

        public void StopLoadThumns()
        {
            lock (loadThumsPageIndexs) { loadThumsPageIndexs.Clear(); }
            if (thumsTimer != null)
            {
                thumsTimer?.Stop();
                thumsTimer?.Dispose();
                thumsTimer = null;
            }
            var pdfInfo = DocumentShowHelper.Instance.GetDocumentInfo(documentPath);
            RemoveThumbnails(pdfInfo);
            // Clearing the map after RemoveThumbnails makes the next start treat every page as
            // unloaded.
            pdfInfo.AlreadyLoadThums.Clear();
        }
               
        /// <summary>
        /// 移除缩率图
        /// </summary>
        /// <param name="pdfInfo"></param>
        /// <param name="showStartIndex"></param>
        /// <param name="showEndIndex"></param>
        private void RemoveThumbnails(DocumentInfoModel pdfInfo, int showStartIndex = -1, int showEndIndex = -1)
        {
            // With both bounds given, only pages outside [start, end) are cleared; with the
            // defaults every loaded page is. Entries are set to empty instead of being removed,
            // and ToList copies the matches because the loop writes into the map.
            if (showStartIndex != -1 && showEndIndex != -1)
            {
                foreach (var item in pdfInfo.AlreadyLoadThums.Where(p => (p.Key < showStartIndex || p.Key >= showEndIndex) && !string.IsNullOrEmpty(p.Value)).ToList())
                {
                    boardControl.SetThums(null, item.Key);
                    pdfInfo.AlreadyLoadThums[item.Key] = string.Empty;
                }
            }
            else
            { 
                foreach (var item in pdfInfo.AlreadyLoadThums.Where(p => !string.IsNullOrEmpty(p.Value)).ToList())
                {
                    boardControl.SetThums(null, item.Key);
                    pdfInfo.AlreadyLoadThums[item.Key] = string.Empty;
                }
            }
        }


        /// <summary>
        /// 加载显示窗口内的所有缩率图
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        private void LoadShowThumbnailsIndexs(DocumentInfoModel pdfInfo, int startIndex, int endIndex)
        {
            lock (loadThumsPageIndexs)
            {
                loadThumsPageIndexs.Clear();
                for (var index = startIndex; index < endIndex; index++)
                {
                    // A page is queued when it has no entry or an empty one, so thumbnails already
                    // shown are not loaded again.
                    if (!pdfInfo.AlreadyLoadThums.ContainsKey(index) || string.IsNullOrEmpty(pdfInfo.AlreadyLoadThums[index])) 
                    {
                        loadThumsPageIndexs.Enqueue(index);
                    }
                }
            }
        }

        /// <summary>
        /// 开启线程去加载其他缩略图
        /// </summary>
        private void StartLoadThumbnailsTimer(DocumentInfoModel pdfInfo)
        {
            // 缩略图保存文件夹
            var directoryPath = Path.Combine(Constants.ThumbsFolder, pdfInfo.FileMd5);
            FileUtil.CreateDirectory(directoryPath);
            int generation;
            lock (loadThumsPageIndexs)
            {
                // Incremented under the lock, so the increment cannot interleave with the
                // comparison in RequeuePage or in the callback.
                generation = ++loadGeneration;
            }
            // The callback loops until the queue is empty, the timer is cleared, or a newer
            // generation starts. Each page is dequeued under the lock but loaded outside it.
            thumsTimer = BasicUtil.SetTimers(() =>
            {
                while (true)
                {
                    int exportPage;
                    lock (loadThumsPageIndexs)
                    {
                        if (thumsTimer == null || generation != loadGeneration)
                        {
                            return;
                        }
                        // 是否需要打断该循环
                        if (loadThumsPageIndexs.Count <= 0)
                        {
                            if (thumsTimer != null)
                            {
                                thumsTimer?.Stop();
                                thumsTimer?.Dispose();
                                thumsTimer = null;
                            }
                            return;
                        }

                        exportPage = loadThumsPageIndexs.Dequeue();
                    }
                    try
                    {
                        // Checked again because the page may have been loaded after it was queued.
                        if (pdfInfo.AlreadyLoadThums.ContainsKey(exportPage) && !string.IsNullOrEmpty(pdfInfo.AlreadyLoadThums[exportPage])) 
                        {
                            continue;
                        }
                        // 目标缩略图路径，防止已经有缩略图了
                        string imagePath = System.IO.Path.Combine(directoryPath, pdfInfo.FileMd5 + "_" + exportPage + ".png");
                        if (System.IO.File.Exists(imagePath))
                        {
                            // An existing PNG for this file and page is shown directly, with no
                            // rendering or export.
                            ToolsHelper.DispatcherInvoke(() => 
                            {
                                boardControl.SetThums(imagePath, exportPage);
                                pdfInfo.AlreadyLoadThums[exportPage] = imagePath;
                            });
                            continue;
                        }
                        // PDFs, and pages the viewer's document already has, are rendered from
                        // that document with arguments 96, 96. Any other page is exported one step
                        // at a time through Word.
                        if (pdfInfo.FileType == FileType.PDF || viewer.Document.IsPageExists(exportPage))
                        {
                            using (Bitmap image = viewer.Document.Render(exportPage, 96, 96, false))
                            {
                                // DispatcherInvoke waits until the UI thread has run the action,
                                // so the bitmap is saved before the using block disposes it. The
                                // map is also written on the UI thread.
                                ToolsHelper.DispatcherInvoke(() =>
                                {
                                    image.Save(imagePath);
                                    boardControl.SetThums(imagePath, exportPage);
                                    pdfInfo.AlreadyLoadThums[exportPage] = imagePath;
                                });
                            }
                        }
                        else
                        {
                            var exportResult = wordExportPdfHelper.ExportForStep(Microsoft.Office.Interop.Word.WdExportFormat.wdExportFormatPDF, exportPage);
                            if (exportResult.ExportStepState != WordExportPdfHelper.ExportForStepStates.ExportFail)
                            {
                                if (File.Exists(exportResult.ExportPath))
                                {
                                    var thumpDocument = Com.Zenvelin.DocumentViewer.Models.PdfDocument.Load(exportResult.ExportPath, -1);

                                    // The exported file begins at StartPageIndex, so the page
                                    // number is shifted. For example, exportPage 10 with
                                    // StartPageIndex 9 renders index 2 of that file.
                                    using (Bitmap image = thumpDocument.Render(exportPage + 1 - exportResult.StartPageIndex, 96, 96, false))
                                    {
                                        ToolsHelper.DispatcherInvoke(() =>
                                        {
                                            image.Save(imagePath);
                                            boardControl.SetThums(imagePath, exportPage);
                                            pdfInfo.AlreadyLoadThums[exportPage] = imagePath;
                                        });
                                    }
                                    thumpDocument.Dispose(); 
                                }
                                else
                                {
                                    Com.Zenvelin.Utils.LogUtil.Log.Debug("StartLoadThums ExportForStep File Not Exists Fail: " + exportResult.ToString());
                                    // A failed page goes back to the end of the queue, so the
                                    // other queued pages are tried before it comes up again.
                                    RequeuePage(exportPage, generation);
                                }
                            }
                            else
                            {
                                Com.Zenvelin.Utils.LogUtil.Log.Debug("StartLoadThums ExportForStep Fail: " + exportResult.ToString());
                                RequeuePage(exportPage, generation);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Com.Zenvelin.Utils.LogUtil.Log.Error("StartLoadThums Export Page:" + exportPage + " Error: " + ex);
                        RequeuePage(exportPage, generation);
                    }
                }
            }, 10, true);
        }

        private void RequeuePage(int pageIndex, int generation)
        {
            lock (loadThumsPageIndexs)
            {
                // A retry from an older generation is dropped, so it cannot enter the queue of a
                // newer window.
                if (generation == loadGeneration)
                {
                    loadThumsPageIndexs.Enqueue(pageIndex);
                }
            }
        }


        /// <summary>
        /// 调整图片大小
        /// </summary>
        /// <param name="orgSize"></param>
        /// <returns></returns>
        private System.Windows.Size AdjustImageWidthAndHeigh(System.Windows.Size orgSize)
        {
            // Fits a size inside a 200x163 box for landscape or square input, or 150x210 for
            // portrait, keeping the aspect ratio and never enlarging. For example, 400x300 has a
            // ratio of 1.33, above 200/163, so the width becomes 200 and the height 150. A 300x600
            // input has a ratio of 0.5, below 150/210, so it becomes 105x210.
            if (orgSize == System.Windows.Size.Empty) return orgSize;

            // 当前需要的缩略图尺寸，这里采用 200*162.5=1.23  150*210 = 0.714
            System.Windows.Size descSize = System.Windows.Size.Empty;
            if (orgSize.Width >= orgSize.Height)
            {
                descSize = new System.Windows.Size(200, 163);
            }
            else
            {
                descSize = new System.Windows.Size(150, 210);
            }
            if (orgSize.Width <= descSize.Width && orgSize.Height <= descSize.Height) return orgSize;

            var orgRatio = orgSize.Width * 1.0 / orgSize.Height;
            var descRatio = descSize.Width * 1.0 / descSize.Height;
            if (orgRatio >= descRatio)
            {
                var targetW = descSize.Width;
                var targetH = targetW / orgRatio;
                return new System.Windows.Size((int)Math.Ceiling(targetW), (int)Math.Ceiling(targetH));
            }
            else
            {
                var targetH = descSize.Height;
                return new System.Windows.Size((int)Math.Ceiling(targetH * orgRatio), (int)Math.Ceiling(targetH));
            }
        }
    }
}
