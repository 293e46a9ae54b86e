/*
 * Receives messages from a named pipe, unwraps their JSON into MateAddinToPPTMsgModel and applies
 * each one to the PowerPoint presentation it targets. Initial registers PipeHandler with the pipe
 * singleton and Dispose unregisters it, so nothing is handled before Initial or after Dispose.
 * PipeHandler strips an encode flag from the type, GetWBOperateModelByMsg unwraps the nested
 * payload, and DealMateAddinMsg finds the PPTVariableInfo for the message key and switches on the
 * message type. Several handlers run their Office calls through UtilTools.DispatcherInvoke.
 * InsertClassTool and CancelClassTool share the EditClassToolShapes map on that PPTVariableInfo,
 * and each removes the entry for the key it handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Com.Zenvelin;
using TipWindows = Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.DataModel;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;

using Newtonsoft.Json;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

using SollaRo.Utils;

using SlideShowWindow = Microsoft.Office.Interop.PowerPoint.SlideShowWindow;
using IPCCmd = Com.Zenvelin.NamedPipe.PipeMsgType;

namespace SollaRo.Applications
{
    /// <summary>
    /// MateAddin消息处理类
    /// </summary>
    public class MateAddinMsgDealHelper : IDisposable
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public void Initial()
        {
            LogUtil.Log.Info($"MateAddinMsgDealHelper Ini..");

            // Registration is the only way PipeHandler gets called. Dispose passes the same method
            // to UnRegister.
            PipeInterfaces.Instances().Register(PipeHandler);
        }

        /// <summary>
        /// Deserializes the request, then on the dispatcher does the following in order: brings the
        /// presentation window forward, activates PowerPoint, inserts the shape chosen by
        /// ShowClassToolType, and reconciles EditClassToolShapes. On failure the stored shape for
        /// ClassToolKey is made visible and selected again. On success that stored shape is
        /// deleted. In both cases the key is removed and the cursor is shown.
        /// </summary>
        private void InsertClassTool(PPTVariableInfo pPTVariableInfo, MateAddinToPPTMsgModel pPTModel)
        {
            // Deserialization runs on the pipe thread outside the dispatcher and outside any try
            // here, so a malformed message throws back to PipeHandler's catch, is logged, and
            // nothing is inserted.
            var insertHanzi = JsonConvert.DeserializeObject<MateInsertClassToolModel>(pPTModel.Message);

            UtilTools.DispatcherInvoke(() =>
            {
                try
                {
                    var ppthwnd = OfficeApplication.GetInstance().GetPPTPreWindowHandle(pPTVariableInfo.PPTPresentation);
                    // A zero handle means no window was found, so the foreground call is skipped
                    // rather than made with a null window.
                    if (ppthwnd != IntPtr.Zero)
                    {
                        NativeMethods.SetForegroundWindow(ppthwnd);
                    }

                    //激活PPTApplicationff
                    try
                    {
                        // Activation failures are caught and logged by this inner try, so a
                        // missing slide or a COM error here does not stop the insert that follows.
                        if (OfficeApplication.GetInstance().GetSelectedSilde() != null)
                        {
                            OfficeApplication.GetInstance().GetSelectedSilde().Application.Activate();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log.Info("InsertClassTool ActivateApplication Error: " + ex.GetBaseException()?.ToString());
                    }

                    // Starting at false means a ShowClassToolType that matches no case is treated
                    // as a failed insert, which restores the edited shape and shows the failure
                    // box.
                    bool insertSucceeded = false;
                    switch (insertHanzi.ShowClassToolType)
                    {
                        case ShowClassToolTypes.Character:
                            insertSucceeded = ShapeTools.InsertHanzi(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                            break;
                        case ShowClassToolTypes.English:
                            insertSucceeded = ShapeTools.InsertECDict(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                            break;
                        case ShowClassToolTypes.Letter:
                            insertSucceeded = ShapeTools.InsertLetter(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                            break;
                        case ShowClassToolTypes.Poetry:
                            try
                            {
                                Slide tmpSlide = null;
                                // Poetry data is a JSON object whose "isNew" value must
                                // deserialize as a boolean for the cast. When it is true, a slide
                                // is added after the current one, the selection is cleared and the
                                // new slide is selected before inserting. A missing key or a
                                // non-boolean value throws into the catch below and leaves
                                // insertSucceeded false.
                                var keyValues = JsonConvert.DeserializeObject<Dictionary<string, object>>(insertHanzi.Data);
                                if ((bool)keyValues["isNew"])
                                {
                                    tmpSlide = OfficeApplication.GetInstance().AddSlideToNext(pPTVariableInfo.PPTPresentation);
                                    OfficeApplication.GetInstance().ClearEditAndSelectedShape();
                                    tmpSlide.Select();
                                }
                                insertSucceeded = ShapeTools.InsertPoetry(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                                // tmpSlide stays null when isNew is false, so only a newly added
                                // slide is selected again after the insert.
                                tmpSlide?.Select();
                            }
                            catch (Exception ex)
                            {
                                LogUtil.Log.Info("InsertClassTool InsertPoetry Error: " + ex.GetBaseException()?.ToString());
                            }
                            break;
                        case ShowClassToolTypes.Cone:
                            insertSucceeded = ShapeTools.InsertCone(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                            break;
                        case ShowClassToolTypes.Cube:
                            insertSucceeded = ShapeTools.InsertCube(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                            break;
                        case ShowClassToolTypes.Cylinder:
                            insertSucceeded = ShapeTools.InsertCylinder(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                            break;
                        case ShowClassToolTypes.PhysicsFlatThrow:
                            insertSucceeded = ShapeTools.InsertPhysicsFlatThrow(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                            break;
                        case ShowClassToolTypes.PhysicsLine:
                            insertSucceeded = ShapeTools.InsertPhysicsLine(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                            break;
                        case ShowClassToolTypes.Math:
                            insertSucceeded = ShapeTools.InsertMath(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                            break;
                        case ShowClassToolTypes.Chemist:
                            insertSucceeded = ShapeTools.InsertChemist(insertHanzi.ImagePath, insertHanzi.Data, insertHanzi.Ratio, insertHanzi.BaseHeight);
                            break;
                    }

                    // Failure path: the shape registered under ClassToolKey is made visible and
                    // selected again. The key is removed whether or not the stored shape is null.
                    if (!insertSucceeded)
                    {
                        if (pPTVariableInfo.EditClassToolShapes.ContainsKey(insertHanzi.ClassToolKey))
                        {
                            var shape = pPTVariableInfo.EditClassToolShapes[insertHanzi.ClassToolKey];
                            if (shape != null)
                            {
                                OfficeApplication.GetInstance().SetShpaeVisible(shape, MsoTriState.msoTrue);
                                shape.Select();
                            }
                            pPTVariableInfo.EditClassToolShapes.Remove(insertHanzi.ClassToolKey);
                        }

                        TipWindows.MateMessageBox.Show("添加失败", "", MessageBoxButton.OK);
                    }
                    else
                    {
                        // Success path: the previously stored shape is deleted and its key
                        // removed. A key that was never registered leaves the map unchanged.
                        if(pPTVariableInfo.EditClassToolShapes.ContainsKey(insertHanzi.ClassToolKey))
                        {
                            var shape = pPTVariableInfo.EditClassToolShapes[insertHanzi.ClassToolKey];
                            if (shape != null)
                            {
                                shape.Delete();
                            }
                            pPTVariableInfo.EditClassToolShapes.Remove(insertHanzi.ClassToolKey);
                        }
                    }

                    // ShowCursor(1) increments the Win32 cursor display counter. It runs after
                    // either branch, but it is skipped if anything above throws into the outer
                    // catch.
                    NativeMethods.ShowCursor(1);
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Info("InsertClassTool Error: " + ex.GetBaseException()?.ToString());
                }
            });

            return;
        }

        /// <summary>
        /// Acts only when ClassToolKey is registered, and unknown keys are ignored without touching
        /// the dispatcher. Activation is the first step inside the try, so an exception there skips
        /// restoring the shape and leaves the map entry in place.
        /// </summary>
        private static void CancelClassTool(MateAddinToPPTMsgModel pPTModel,PPTVariableInfo pPTVariableInfo)
        {
            var cancel = JsonConvert.DeserializeObject<MateCancelInsertClassToolModel>(pPTModel.Message);
            if (pPTVariableInfo.EditClassToolShapes.ContainsKey(cancel.ClassToolKey))
            {
                UtilTools.DispatcherInvoke(() =>
                {
                    try
                    {
                        OfficeApplication.GetInstance().GetSelectedSilde().Application.Activate();

                        var shape = pPTVariableInfo.EditClassToolShapes[cancel.ClassToolKey];
                        if (shape != null)
                        {
                            OfficeApplication.GetInstance().SetShpaeVisible(shape, MsoTriState.msoTrue);
                            shape.Select();
                        }
                        pPTVariableInfo.EditClassToolShapes.Remove(cancel.ClassToolKey);
                        NativeMethods.ShowCursor(1);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log.Info("CancelClassTool Error: " + ex.GetBaseException()?.ToString());
                    }
                });
            }
        }

        /// <summary>
        /// Maximizes the container window on the dispatcher when one is set. Otherwise it does
        /// nothing.
        /// </summary>
        private void PPTMaxShowAndActive(PPTVariableInfo pPTVariableInfo)
        {
            UtilTools.DispatcherInvoke(() =>
            {
                if (pPTVariableInfo.PPTContainerWindow != null)
                {
                    pPTVariableInfo.PPTContainerWindow.WindowState = WindowState.Maximized;
                }
            });
        }

        /// <summary>
        /// Guards run in order: a null model, no tracked presentations, then an unknown key. Each
        /// one logs and returns before any handler runs.
        /// </summary>
        private void DealMateAddinMsg(MateAddinToPPTMsgModel pPTModel)
        {
            if (pPTModel == null)
            {
                LogUtil.Log.Info("DealMateAddinMsg pPTModel Is Null");
                return;
            }

            if (!OfficeApplication.GetInstance().PPTVariableInfos.Any())
            {
                LogUtil.Log.Info("DealMateAddinMsg PPTVariableInfos.Count < 0");
                return;
            }

            // The message Key selects which presentation the command applies to. A key with no
            // match drops the message.
            PPTVariableInfo pPTVariableInfo = OfficeApplication.GetInstance().GetPPtVarInfoToKey(pPTModel.Key);
            if (pPTVariableInfo == null)
            {
                LogUtil.Log.Info("DealMateAddinMsg pPTVariableInfo Is Null");
                return;
            }

            switch (pPTModel.MateAddinMsgType)
            {
                case MateAddinToPPTMsgTypes.SlideShowBegin:
                        SlideShowBegin(pPTModel, pPTVariableInfo);
                    break;

                // Both types end the show. If the show window object exists and its handle still
                // names a live window, the flag is set before Exit so it is already true when the
                // show ends. Otherwise SlideShowEndDispose cleans up directly, since there is no
                // show left to exit.
                case MateAddinToPPTMsgTypes.WhiteboardWin__Close:
                case MateAddinToPPTMsgTypes.SlideShowEnd:
                    {
                        UtilTools.DispatcherInvoke(() =>
                        {
                            if ((pPTVariableInfo.PPTSlideShowWindow != null) && (BasicUtil.CheckWindowExists(pPTVariableInfo.PPTSlideShowWindowHwnd) == true))
                            {
                                LogUtil.Log.Info("DealMateAddinMsg SlideShowEnd PPTSlideShowWindow Exists");
                                pPTVariableInfo.IsMateSlideShowEndPPT = true;
                                pPTVariableInfo.PPTSlideShowWindow.View.Exit();
                            }
                            else
                            {
                                LogUtil.Log.Info("DealMateAddinMsg SlideShowEnd PPTSlideShowWindow Not Exists");
                                pPTVariableInfo.SlideShowEndDispose();
                            }
                        });
                    }
                    break;

                case MateAddinToPPTMsgTypes.PPTThumChangePage:
                    {
                        UtilTools.DispatcherInvoke(() =>
                        {
                            if (pPTVariableInfo.PPTSlideShowWindow != null)
                            {
                                // Message must be an integer string for Convert.ToInt32. The page
                                // and -1 are handed to StartPowerPointImage together with the
                                // current show window.
                                OfficeApplication.GetInstance().StartPowerPointImage(pPTVariableInfo.PPTSlideShowWindow, Convert.ToInt32(pPTModel.Message), -1);
                            }
                            else
                            {
                                LogUtil.Log.Info("StartLoadPPTThums pPTVariableInfo.PPTSlideShowWindow Is Null");
                            }
                        });
                    }
                    break;
                case MateAddinToPPTMsgTypes.PPTCurr:
                    // Stops and disposes the shared thumbnail timer, then nulls the property so a
                    // second PPTCurr message finds nothing to dispose. This runs on the pipe
                    // thread, not the dispatcher.
                    if (OfficeApplication.GetInstance().ThumsTimer != null)
                    {
                        OfficeApplication.GetInstance().ThumsTimer.Stop();
                        OfficeApplication.GetInstance().ThumsTimer.Dispose();
                        OfficeApplication.GetInstance().ThumsTimer = null;
                    }
                    break;
                case MateAddinToPPTMsgTypes.InsertClassTool:
                    {
                        InsertClassTool(pPTVariableInfo, pPTModel);
                    }
                    break;
                case MateAddinToPPTMsgTypes.CancelClassTool:
                    {
                        CancelClassTool(pPTModel, pPTVariableInfo);
                    }
                    break;
                case MateAddinToPPTMsgTypes.WhiteBoardChangePage:
                    {
                        WhiteBoardChangePage(pPTModel, pPTVariableInfo);
                    }
                    break;
                case MateAddinToPPTMsgTypes.PPTMaxShowAndActive:
                    {
                        PPTMaxShowAndActive(pPTVariableInfo);
                    }
                    break;
                case MateAddinToPPTMsgTypes.PPTSaveToCloud:
                    SyncFileHandler(pPTVariableInfo, pPTModel.Message);
                    break;
                case MateAddinToPPTMsgTypes.UACSetOwner:
                    UACSetOwner(pPTVariableInfo, pPTModel.Message);
                    break;
                case MateAddinToPPTMsgTypes.CompletedAction:
                    // Only sets the flag. Nothing else reacts to this message here.
                    pPTVariableInfo.IsShowToolBarHideTip = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stores the handle from the message on the presentation's state, then activates and
        /// focuses that presentation. Unlike most handlers it runs on the pipe thread.
        /// </summary>
        private static void SlideShowBegin(MateAddinToPPTMsgModel pPTModel, PPTVariableInfo pPTVariableInfo)
        {
            MateSlideShowBeginModel slideBegin = JsonConvert.DeserializeObject<MateSlideShowBeginModel>(pPTModel.Message);
            pPTVariableInfo.CurrentWhiteboardHandle = slideBegin.WhiteBoardWindowHandle;

            OfficeApplication.GetInstance().PPTSetActiveAndSetFocus(pPTVariableInfo);
        }

        /// <summary>
        /// Writes GWL_HWNDPARENT, which for a top-level Win32 window sets its owner. SetToPPT makes
        /// the given window owned by the slide show form and then focuses the presentation.
        /// SetToPPTMain makes it owned by the presentation window and brings it to the foreground.
        /// Handles pass through int before uint to fit the SetWindowLong parameter, and other types
        /// do nothing.
        /// </summary>
        private void UACSetOwner(PPTVariableInfo pPTVariableInfo, string message)
        {
            var Model = JsonConvert.DeserializeObject<UACSetOwnerModel>(message);
            switch (Model.UACSetOwnerType)
            {
                case UACSetOwnerTypes.SetToPPT:
                    NativeMethods.SetWindowLong(Model.MateWindowHandle, WndAttribute.GWL_HWNDPARENT, (uint)(int)pPTVariableInfo.PPTSlideShowWindowFormHwnd);
                    NativeMethods.SetWindowLong(Model.MateWindowHandle, WndAttribute.GWL_HWNDPARENT, (uint)(int)pPTVariableInfo.PPTSlideShowWindowFormHwnd);
                    OfficeApplication.GetInstance().PPTSetActiveAndSetFocus(pPTVariableInfo);
                    break;
                case UACSetOwnerTypes.SetToPPTMain:
                    NativeMethods.SetWindowLong(Model.MateWindowHandle, WndAttribute.GWL_HWNDPARENT, (uint)(int)pPTVariableInfo.PresentationWindowHandle);
                    NativeMethods.SetWindowLong(Model.MateWindowHandle, WndAttribute.GWL_HWNDPARENT, (uint)(int)pPTVariableInfo.PresentationWindowHandle);
                    NativeMethods.SetForegroundWindow(Model.MateWindowHandle);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Saves the presentation to model.FilePath, then deletes the previous file on a
        /// thread-pool continuation one second later. A null model skips everything. Exceptions
        /// thrown inside the continuation are not seen by this catch.
        /// </summary>
        private void SyncFileHandler(PPTVariableInfo pPTVariableInfo, string msg)
        {
            try
            {
                var model = JsonConvert.DeserializeObject<PPTSaveToCloudModel>(msg);
                if (model != null)
                {
                    // FullName is read before SaveAs because PowerPoint's SaveAs switches the open
                    // presentation to the new path. Reading it afterwards would name the new file
                    // instead of the old one.
                    var oldFullName = pPTVariableInfo.PPTPresentation.FullName;
                    pPTVariableInfo.PPTPresentation.SaveAs(model.FilePath, PpSaveAsFileType.ppSaveAsDefault, MsoTriState.msoTriStateMixed);
                    Task.Delay(1000).ContinueWith(t =>
                    {
                        //删除文件
                        FileUtil.DeleteFile(oldFullName, true);
                    });
                }

            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("SyncFileHandler: " + ex.ToString());
            }
        }

        /// <summary>
        /// Message "true" moves to the next slide, "false" to the previous one, and any integer is
        /// a zero-based page. For example, "2" calls GotoSlide(3). ToLower lets "True" and "FALSE"
        /// match. Empty messages return before touching the dispatcher, and nothing happens when no
        /// show window is set.
        /// </summary>
        private void WhiteBoardChangePage(MateAddinToPPTMsgModel pPTModel, PPTVariableInfo pPTVariableInfo)
        {
            string result = pPTModel.Message;//true:下一个；false:上一个
            if (string.IsNullOrEmpty(pPTModel.Message))
            {
                return;
            }

            result = result.ToLower();
            UtilTools.DispatcherInvoke(() =>
            {
                try
                {
                    if (pPTVariableInfo.PPTSlideShowWindow != null)
                    {

                        switch (result)
                        {
                            case "true":
                                // NextDateTime is stamped only when the move stays inside the
                                // deck. For example, with 10 slides on slide 10, "true" does not
                                // stamp the time, but View.Next is still called.
                                if (pPTVariableInfo.PPTSlideShowWindow.View.CurrentShowPosition <= pPTVariableInfo.PPTSlideShowWindow.Presentation.Slides.Count
                                    && pPTVariableInfo.PPTSlideShowWindow.View.Slide.SlideIndex < pPTVariableInfo.PPTSlideShowWindow.Presentation.Slides.Count)
                                {
                                    pPTVariableInfo.NextDateTime = DateTime.Now;
                                }
                                pPTVariableInfo.PPTSlideShowWindow.View.Next();
                                LogUtil.Log.Debug($"PPT Do WhiteBoardChangePage Next");
                                break;
                            case "false":
                                // Stamps only when there is an earlier slide. On slide 1, "false"
                                // still calls Previous without updating NextDateTime.
                                if (pPTVariableInfo.PPTSlideShowWindow.View.CurrentShowPosition <= pPTVariableInfo.PPTSlideShowWindow.Presentation.Slides.Count
                                    && pPTVariableInfo.PPTSlideShowWindow.View.Slide.SlideIndex > 1)
                                {
                                    pPTVariableInfo.NextDateTime = DateTime.Now;
                                }

                                pPTVariableInfo.PPTSlideShowWindow.View.Previous();
                                LogUtil.Log.Debug($"PPT Do WhiteBoardChangePage Previous");
                                break;
                            default:
                                int pageIndex = 0;
                                // A non-numeric, non-boolean message is logged and ignored. A
                                // numeric one always stamps NextDateTime before navigating.
                                if (int.TryParse(result, out pageIndex))
                                {
                                    pPTVariableInfo.NextDateTime = DateTime.Now;
                                    pPTVariableInfo.PPTSlideShowWindow?.View.GotoSlide(pageIndex + 1, MsoTriState.msoTrue);
                                }
                                else
                                {
                                    LogUtil.Log.Error("WhiteBoardChangePage Error result is : " + result);
                                }
                                break;
                        }

                        // After any branch the show window is activated again, so focus returns to
                        // the slide show after the page change.
                        if (pPTVariableInfo.PPTSlideShowWindow != null)
                        {
                            OfficeApplication.GetInstance().ActivePPT(pPTVariableInfo.PPTSlideShowWindow);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Info("WhiteBoardChangePage Error: " + ex.GetBaseException()?.ToString());
                }
            });
        }

        /// <summary>
        /// 管道接收消息处理
        /// </summary>
        /// <param name="sender">消息发送者</param>
        /// <param name="type">消息类型</param>
        /// <param name="msgParams">消息内容</param>
        /// <returns></returns>
        private string PipeHandler(object sender, int type, string msgParams)
        {
            try
            {
                // If every bit of Encode is set in type, subtracting Encode clears exactly those
                // bits. For example, MateAddinToPPTMsg plus Encode becomes MateAddinToPPTMsg, so
                // encoded and plain forms reach the same case.
                int tmpType = (type & (int)IPCCmd.Encode) == (int)IPCCmd.Encode ? ((type) - (int)IPCCmd.Encode) : type;
                switch (tmpType)
                {
                    case (int)IPCCmd.MateAddinToPPTMsg:
                        // A null model from unwrapping is passed on, and DealMateAddinMsg logs it
                        // and returns.
                        MateAddinToPPTMsgModel wBOperateModel = GetWBOperateModelByMsg(msgParams);
                        DealMateAddinMsg(wBOperateModel);
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("MateAddinMsgDealHelper Error: " +  ex.GetBaseException()?.ToString());
            }

            // Returns an empty string for every type, handled or not, and also after an exception.
            return "";
        }

        /// <summary>
        /// The outer JSON must hold a "PPTMateAddinMsgType" property. Its value's ToString is
        /// parsed again as the model. A nested object gives its JSON text, and a string value is
        /// returned as is, so both an embedded object and an embedded JSON string work. Empty
        /// input, a missing or null property, and parse errors all return null.
        /// </summary>
        private MateAddinToPPTMsgModel GetWBOperateModelByMsg(string msgParams)
        {
            if (string.IsNullOrEmpty(msgParams))
            {
                return null;
            }

            try
            {
                LogUtil.Log.Info("MateAddin GetPPTOperateModelByMsg msgParams: " + msgParams);

                var company = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                if (company.ContainsKey("PPTMateAddinMsgType") && company["PPTMateAddinMsgType"] != null)
                {
                    return JsonConvert.DeserializeObject<MateAddinToPPTMsgModel>(company["PPTMateAddinMsgType"].ToString());
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("GetWBOperateModelByMsg Error: " + ex.GetBaseException().ToString());
            }
            return null;
        }

        #region Dispose
        /// <summary>
        /// Unregisters the handler registered in Initial, so later pipe messages are no longer
        /// routed here.
        /// </summary>
        public void Dispose()
        {
            //管道消息取消
            PipeInterfaces.Instances().UnRegister(PipeHandler);
            LogUtil.Log.Info($"MateAddinMsgDealHelper Disposed");
        }
        #endregion
    }
}
