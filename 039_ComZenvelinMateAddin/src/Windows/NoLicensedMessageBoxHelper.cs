/*
 * Keeps at most one no-license message box per presentation, keyed by PPTMateKey, in a lazily
 * created shared instance. A repeat call for a key that already has a box only passes the new
 * message type to that box. Otherwise a new box is shown, placed above the presentation's window,
 * and stored until its Closed handler removes the entry.
 */
using Com.Zenvelin.DataModel;
using Com.Zenvelin.MateAddin.Models;
using Com.Zenvelin.MateAddin.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.MateAddin.Windows
{
    public class NoLicensedMessageBoxHelper
    {
        private static NoLicensedMessageBoxHelper instance;
        public static NoLicensedMessageBoxHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NoLicensedMessageBoxHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Maps PPTMateKey to that presentation's open box; an entry lives from creation until the
        /// box closes.
        /// </summary>
        private Dictionary<string, NoLicensedMessageBox> messageBoxes = new Dictionary<string, NoLicensedMessageBox>();

        public void ShowMsg(PPTVariableInfo pptInfo, NoLicensedMessageBox.MsgTypes msgType)
        {
            if (messageBoxes.ContainsKey(pptInfo.PPTMateKey))
            {
                messageBoxes[pptInfo.PPTMateKey].ShowMsg(msgType);
                return;
            }
            NoLicensedMessageBox msgBox = new NoLicensedMessageBox();
            //VIP可能被关闭，而之前的弹窗未从字典关闭导致后续VIP弹窗无法被创建
            msgBox.Closed += new EventHandler((s, e) =>
            {
                if (messageBoxes.ContainsKey(pptInfo.PPTMateKey))
                {
                    messageBoxes.Remove(pptInfo.PPTMateKey);
                }
            });
            msgBox.ShowMsg(msgType);
            // The handle is read after ShowMsg because WindowInteropHelper yields a zero handle
            // until the native window exists.
            IntPtr hwd = new System.Windows.Interop.WindowInteropHelper(msgBox).Handle;
            UtilTools.SetWindowAboveInPPT(pptInfo.PPTMateKey, hwd, pptInfo.PresentationHandle, null);

            messageBoxes.Add(pptInfo.PPTMateKey, msgBox);

        }

    }
}
