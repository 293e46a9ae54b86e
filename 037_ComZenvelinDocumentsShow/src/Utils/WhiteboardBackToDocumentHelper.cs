/*
 * Tells the whiteboard process over the named pipe which document windows are open and when
 * slideshows start or end, and picks a document window to bring forward when a back-to-document
 * message arrives. OpenWhiteBoard and WhiteboardVisibleChanged both push the joined window handles
 * through SendPPTSlideHandlesToWhiteboard. OpenWhiteBoard also stores the calling window's file
 * path in backToPPT_OpenWhiteBoardKey. ActiveSlide tries the handle named in the message first,
 * then that stored path, then the first open document found by GetActivatePPTSlidesOrder. Every
 * lookup reads the document table returned by DocumentShowHelper.Instance.GetDocumentInfos().
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading;
using Com.Zenvelin.NamedPipe;
using System.Reflection;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.Utils;
using Com.Zenvelin.DocumentsShow.Windows;
using System.Windows;
using log4net;

namespace Com.Zenvelin.DocumentsShow.Utils
{
    /// <summary>
    /// Process-wide coordinator that tells the whiteboard over the pipe about open document windows
    /// and slideshow start and end, and picks which document to bring forward when the whiteboard
    /// hands control back. Every outgoing message carries type ExcuteSelfEvent and BackType
    /// "Document".
    /// </summary>
    public class WhiteboardBackToDocumentHelper
    {
       
        #region 单例
        private static WhiteboardBackToDocumentHelper instance;

        /// <summary>
        /// The instance is built on the first read of Instance and reused after that.
        /// </summary>
        public static WhiteboardBackToDocumentHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WhiteboardBackToDocumentHelper();
                }

                return instance;
            }
        }
        private WhiteboardBackToDocumentHelper()
        {
            
        }
        #endregion

       
        /// <summary>
        /// File path of the document window that last opened the whiteboard. It is set only by
        /// OpenWhiteBoard, and only when that path is a key of the document table. ActiveSlide uses
        /// it as its second choice.
        /// </summary>
        string backToPPT_OpenWhiteBoardKey = string.Empty;

        

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      

        /// <summary>
        /// 打开白板发送消息给主程序当前所有打开的PPT文档
        /// </summary>
        public void OpenWhiteBoard(Window window)
        {
          
            DocumentShowWindow main = window as DocumentShowWindow;
         
                // The handle list is sent before the key is recorded, so the whiteboard hears
                // about every open window, not just this one.
                SendPPTSlideHandlesToWhiteboard();
            //PPT窗口打开后设置当前白板最上层显示的文档
            foreach (KeyValuePair<string, DocumentInfoModel> item in DocumentShowHelper.Instance.GetDocumentInfos())
            {
                // The loop only confirms that the window's path is registered; the value stored is
                // the window's own OpenFilePath.
                if (item.Key == main.OpenFilePath)
                {
                    backToPPT_OpenWhiteBoardKey = main.OpenFilePath;
                    break;
                }
            }
        }



        //白板显示状态
        public void WhiteboardVisibleChanged(string msgParams)
        {
            Dictionary<string, object> messageObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object typeValue;
            WhiteboardType whiteboardType;
            Mutex exist;

            // Goes on only when WhiteboardType parses to Document and a mutex with the name built
            // from that type already exists.
            if (messageObject.TryGetValue("WhiteboardType", out typeValue) && Enum.TryParse(typeValue.ToString(), out whiteboardType)
                && whiteboardType == WhiteboardType.Document
                && Mutex.TryOpenExisting("Mateluncher_" + whiteboardType.ToString(), out exist))
            {
                // The mutex is opened only to test that it exists, so it is released at once.
                exist.Close();
                exist.Dispose();
                exist = null;
                SendPPTSlideHandlesToWhiteboard();
            }
        }

        /// <summary>
        /// 检测文档放映是否开始
        /// </summary>
        public void SlideShowBegin(IntPtr slideHandle)
        {
            // The window handle is sent as a 32-bit number under the SlideShowBegin key.
            var pipeMsg = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                {"type", PipeMsgType.ExcuteSelfEvent},
                {"SlideShowBegin",slideHandle.ToInt32()},
                {"BackType","Document" }
            });
            // 文档赋予白板最上层置顶显示
            PipeInterfaces.Instances().SendMsg(pipeMsg);
        }

        /// <summary>
        /// 检测文档放映是否结束
        /// </summary>
        public void SlideShowEnd(IntPtr slideHandle)
        {
            // Collects the handles of documents that still have a window, minus the one whose show
            // is ending. Example: with windows A and B open and B ending, [A] remains and
            // SlideShowEnd is sent. With only B open, the list is empty and AllSlideShowEnd is
            // sent instead.
            List<IntPtr> addedhandles = DocumentShowHelper.Instance.GetDocumentInfos().Where(p => p.Value.DocumentShowWindow != null).Select(p => p.Value.DocumentWindowHanlde).ToList();
            if (addedhandles.Contains(slideHandle))
            {
                addedhandles.Remove(slideHandle);
            }
            // This branch also runs when slideHandle was never in the list and no other windows
            // are open.
            if (addedhandles.Count()==0)
            {
                string allEndMsg = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    {"type", PipeMsgType.ExcuteSelfEvent},
                    {"AllSlideShowEnd",slideHandle.ToInt32()},
                    {"BackType","Document" }
                });
                // 文档关闭传入最新关闭的句柄值
                PipeInterfaces.Instances().SendMsg(allEndMsg);
                return;
            }
            var pipeMsg = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                {"type", PipeMsgType.ExcuteSelfEvent},
                {"SlideShowEnd",slideHandle.ToInt32()},
                {"BackType","Document" }
            });
            // 文档关闭
            PipeInterfaces.Instances().SendMsg(pipeMsg);
        }



        /// <summary>
        /// 激活白板最上层PDF或Word或PPT文档
        /// </summary>
        public void ActiveSlide(string messageParam)
        {
            // A null or empty parameter does nothing.
            if (string.IsNullOrEmpty(messageParam))
            {
                return;
            }

            try
            {
                // Newtonsoft leaves JSON numbers as boxed values, so each field is read through
                // ToString before it is compared or converted.
                Dictionary<string, object> messageObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(messageParam);

                // 若messageObject中不存在 WhiteBoardBackToPPT，为了避免误判识别为从文档最小化为白板激活消息与不存在BackType字段，直接中止。
                if (!messageObject.ContainsKey("WhiteBoardBackToPPT")|| !messageObject.ContainsKey("BackType")
                    || messageObject["BackType"].ToString() !="Document")
                {
                    return;
                }
                log.Info("BackToPPT_ActiveSlide:WhiteBoardBackToPPT");
                // 从白板返回PPT，如果当前显示的文档在白板上，则该文档在白板上直接激活该文档
                if (messageObject.ContainsKey("WhiteBoardBackToPPT") && messageObject["WhiteBoardBackToPPT"] != null)
                {
                    // The handle value is parsed from its text form. A non-numeric value throws,
                    // and the catch below logs it.
                    IntPtr handle = new IntPtr(Convert.ToInt32(messageObject["WhiteBoardBackToPPT"].ToString()));

                    // The first document whose live window has this handle is brought forward, and
                    // the search stops there.
                    foreach (KeyValuePair<string, DocumentInfoModel> item in DocumentShowHelper.Instance.GetDocumentInfos())
                    {
                        if (item.Value.DocumentShowWindow != null && item.Value.DocumentWindowHanlde == handle)
                        {
                            DocumentShowHelper.Instance.SetWindowForeground(item.Key);
                            return;
                        }
                    }
                }

                // 如果白板上的文档已经打开，且窗体存在，则直接激活白板上的文档
                if (DocumentShowHelper.Instance.GetDocumentInfos().ContainsKey(backToPPT_OpenWhiteBoardKey)
                    && DocumentShowHelper.Instance.GetDocumentInfo(backToPPT_OpenWhiteBoardKey).DocumentShowWindow != null)
                {
                    log.Info("BackToPPT_ActiveSlide:OpenWhiteboardPPT: " + DocumentShowHelper.Instance.GetDocumentInfo(backToPPT_OpenWhiteBoardKey).OpenFilePath);
                    // 激自己
                    DocumentShowHelper.Instance.SetWindowForeground(backToPPT_OpenWhiteBoardKey);
                    return;
                }

                // 白板另外一个文档激活, 或者最先打开得激活（如果最新打开的为PDF,则不能激活）

                DocumentInfoModel orderFirst = GetActivatePPTSlidesOrder().FirstOrDefault();
                if (orderFirst != null)
                {
                    log.Info("BackToPPT_ActiveSlide:OpenActivatePPT: " + orderFirst.OpenFilePath);
                    DocumentShowHelper.Instance.SetWindowForeground(orderFirst.OpenFilePath);
                }
            }
            catch (Exception e)
            {
                // Any failure, including bad JSON or a bad handle, is logged and not passed on to
                // the caller.
                log.Error("BackToPPT_ActiveSlide Error: " + e.GetBaseException());
            }
        }

        /// <summary>
        /// 把当前打开的PPT句柄及主进程打开的句柄信息发送给白板
        /// </summary>
        private void SendPPTSlideHandlesToWhiteboard()
        {
            // Only entries with a nonzero handle and a live window count. If there are none, no
            // message is sent.
            List<IntPtr> handles = DocumentShowHelper.Instance.GetDocumentInfos().Where(p => p.Value.DocumentWindowHanlde != IntPtr.Zero && p.Value.DocumentShowWindow != null).Select(p => p.Value.DocumentWindowHanlde).ToList();
            if (handles.Count() <= 0)
            {
                return;
            }
            // The handles are joined as text, for example "1234;5678", under the WhiteBoardShowed
            // key.
            var handleStr = string.Join(";", handles);
            var pipeMsg = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                {"type", PipeMsgType.ExcuteSelfEvent},
                {"WhiteBoardShowed", handleStr },
                {"BackType","Document" }
            });
                // 文档赋予白板最上层置顶显示
            PipeInterfaces.Instances().SendMsg(pipeMsg);
        }



        /// <summary>
        /// 获取当前PDF和PPT打开文档的顺序
        /// </summary>
        /// <returns></returns>
        private List<DocumentInfoModel> GetActivatePPTSlidesOrder()
        {
            // Lists the open document windows in the order NativeMethods.EnumWindows visits their
            // handles. Documents whose handle is never visited are left out.
            List<DocumentInfoModel> orders = new List<DocumentInfoModel>();

            // The list of documents not yet matched; each one is removed as its handle is found.
            List<DocumentInfoModel> temps = DocumentShowHelper.Instance.GetDocumentInfos().Where(p => p.Value.DocumentShowWindow != null).Select(p => p.Value).ToList();

            NativeMethods.EnumWindows((hwnd, lparam) =>
           {
               string tile = NativeMethods.GetFormTitle(hwnd);

               // Walks backwards so that removing an item does not skip the next one.
               for (int i = temps.Count() - 1; i >= 0; i--)
               {
                   DocumentInfoModel model = temps[i];
                   if (model.DocumentWindowHanlde == hwnd)
                   {
                       orders.Add(model);
                       temps.Remove(model);
                   }
               }

               // Returning false ends the enumeration once every document has been matched.
               // Example: for documents A and B, if B's handle is visited first, the result is [B,
               // A] and the walk stops after A.
               if (temps.Count() <= 0)
               {
                   return false;
               }

               return true;
           }, 0);

            return orders;
        }
    }
}
