/*
 * Entry point: handles restart arguments, then runs App through SingletonStartUp, logging any
 * exception.
 */
using MateAddin;
using System;
using Com.Zenvelin.Utils;
using System.Windows;
using log4net;
using System.Windows.Threading;

namespace Com.Zenvelin.MateAddin
{
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                StartUp.HandleRestart(args, App.SRestartFlag);

                SingletonStartUp<App> appUtil = new SingletonStartUp<App>();
                appUtil.Run(args);
            }
            catch (Exception e)
            {
                // The exception is logged and Main returns normally.
                LogUtil.Log.Error(e);
            }
        }
    }
}
