/*
 * Entry point: it handles any pending restart using the app's restart flag, then runs App under
 * the single-instance starter, logging any exception that escapes either step.
 */
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Controls.CommonTool;
using System;
using System.IO;
using System.Security.Principal;
using System.Windows;
using Com.Zenvelin.Constant;
using static System.Net.Mime.MediaTypeNames;
using System.Windows.Interop;
using Path = System.IO.Path;
using System.Diagnostics.Eventing.Reader;

namespace WelroTra
{
    public class Program
    {
        /// <summary>
        /// WPF needs the UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                StartUp.HandleRestart(args, App.SRestartFlag);
                new SingletonStartUp<App>().Run(args);
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
        }
    }
}
