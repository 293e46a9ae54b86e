/*
 * Offers two static helpers: one registers the .iwb extension with the running executable, the
 * other posts work to the WPF UI thread.
 */
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Mate.UIControls;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.Pages;
using EventCore;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Com.Zenvelin.Mate.Utils
{
    public class UtilTools
    {
        public UtilTools()
        {

        }
        
        /// <summary>
        /// Makes .iwb a file type whose ProgID is "Exec", with a shell open command that passes the
        /// clicked file to this executable as "%1". Writing under ClassesRoot normally needs
        /// elevated rights; any failure is swallowed.
        /// </summary>
        public static void SaveReg()
        {
            try
            {
                string AssemblyPath = System.Windows.Forms.Application.ExecutablePath;
                string extension = ".iwb";

                RegistryKey theKey = Registry.ClassesRoot.OpenSubKey("", true);
                // Existing keys are deleted and recreated so stale values do not survive.
                if (theKey.OpenSubKey(extension, true) != null)
                    theKey.DeleteSubKeyTree(extension);
                theKey.CreateSubKey(extension);
                theKey.OpenSubKey(extension, true).SetValue("", "Exec");

                if (theKey.OpenSubKey("Exec", true) != null)
                    theKey.DeleteSubKeyTree("Exec");
                theKey.CreateSubKey("Exec");
                RegistryKey mdmKey = theKey.OpenSubKey("Exec", true);
                mdmKey.CreateSubKey("shell");
                RegistryKey mdmKey2 = mdmKey.OpenSubKey("shell", true);

                mdmKey2.CreateSubKey("open");
                RegistryKey mdmKey3 = mdmKey2.OpenSubKey("open", true);

                mdmKey3.CreateSubKey("command");
                RegistryKey mdmKey4 = mdmKey3.OpenSubKey("command", true);
                // Both the executable path and %1 are quoted so paths with spaces arrive as single
                // arguments.
                string strInstallExe = "\"" + AssemblyPath + "\" \"%1\"";
                mdmKey4.SetValue("", strInstallExe);
            }
            catch (Exception ex)
            {
                Console.WriteLine("", ex);
            }
        }

        public static void RunCurrent(Action action)
        {
            // Without a WPF application the action is silently dropped.
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            // Replaces the calling thread's synchronization context with the UI dispatcher's
            // context, and the change persists after this method returns.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
            // Posting is asynchronous, so the action runs later on the UI thread, even when the
            // caller is already on it.
            SynchronizationContext.Current.Post(pl => { action(); }, null);
        }
    }
}
