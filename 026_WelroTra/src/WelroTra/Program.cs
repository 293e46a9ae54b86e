/*
 * Entry point: passes the arguments through the restart and start-path helpers, then runs App
 * through StartUp, which derives from SingletonStartUp<App>. Any exception is logged.
 */
using Com.Zenvelin.Utils;
using Com.Zenvelin.Utils.LogUtil;
using Microsoft.VisualBasic.ApplicationServices;
using System;

namespace WelroTra
{
    public class StartUp : SingletonStartUp<App> { }
    public class Program
    {
        /// <summary>
        /// WPF needs its UI thread to be in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {               
                Com.Zenvelin.Utils.StartUp.HandleRestart(args, "6");
                Com.Zenvelin.Utils.StartUp.HandleOtherStartPath(args);
                StartUp startup = new StartUp();
                ((WindowsFormsApplicationBase)startup).Run(args);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }
    }
}
