/*
 * Entry point that hands one MainService instance to the service control manager.
 */
using System.ServiceProcess;

namespace QUARARIX
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new MainService() });
        }
    }
}
