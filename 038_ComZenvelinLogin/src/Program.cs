/*
 * Handles a restart request, then runs App as a single-instance application, logging any exception
 * that escapes startup.
 */
using System;
using Com.Zenvelin.Login;
using Com.Zenvelin.Utils;
using static Com.Zenvelin.Utils.LogUtil;

namespace Com.Zenvelin.Login
{
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			try
			{
				StartUp.HandleRestart(args, "6");
				var application = new SingletonStartUp<App>();
				application.Run(args);
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}
	}
}
