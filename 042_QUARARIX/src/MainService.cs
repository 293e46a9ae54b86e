/*
 * Runs as a Windows service that configures log4net from a watched config file and then starts an
 * ElroTia server on a background task after a 10-second delay, using the TCP port and serial port
 * name from SCCSConfig. OnStop calls Stop on that server through the shared service field, which
 * stays null until the delayed task has built it. Starting also prunes old log files.
 */
using log4net;
using log4net.Config;
using QUARARIX.Communication;
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading.Tasks;
using RGCommon = QUARARIX.Communication.Common;

namespace QUARARIX
{
    public partial class MainService : ServiceBase
    {
        ElroTia service = null;
        /// <summary>
        /// Assigned at field initialization so InitLog failures can still be logged before log4net
        /// is configured.
        /// </summary>
        ILog log = LogManager.GetLogger(typeof(MainService));
        void InitLog()
        {
            XmlConfigurator.ConfigureAndWatch(new FileInfo(RGPath.Instance.ConfigPath));
            log = LogManager.GetLogger(typeof(MainService));
        }
        public MainService()
        {
            InitializeComponent();
        }

        void StartServer()
        {
            try
            {
                InitLog();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            // Task.Run returns at once, so OnStart does not wait through the delay; errors inside
            // are only logged.
            Task.Run(() =>
            {
                log.Info("延迟10秒启动服务");
                Task.Delay(10000).Wait();
                log.Info("开启服务");
                try
                {
                    service = new ElroTia(SCCSConfig.Instance.TcpPort, SCCSConfig.Instance.PortName);
                    service.Start();
                    log.Info(string.Format("服务启动成功！TCP端口：{0},串口号：{1}版本号：{2},版本时间：{3}", SCCSConfig.Instance.TcpPort, SCCSConfig.Instance.PortName, RGCommon.Version, RGCommon.VersionTime));
                }
                catch(Exception ex)
                {
                    log.Error(ex);
                }
            });           
        }
        void CloseServer()
        {
            try
            {
                // A stop requested during the delay finds service null and skips Stop.
                service?.Stop();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        protected override void OnStart(string[] args)
        {
            StartServer();
            // Runs synchronously right after the task is queued, so pruning can finish before the
            // server starts.
            DeleteLog(30);
        }

        protected override void OnStop()
        {
            CloseServer();
        }
        /// <summary>
        /// 删除几天前的日志
        /// </summary>
        /// <param name="days"></param>
        void DeleteLog(int days)
        {
            string dir = RGPath.Instance.SCCSLogPath;
            log.Info(string.Format("删除超过{0}天的日志，日志目录：{1}", days, dir));
            if (Directory.Exists(dir))
            {
                foreach (var item in Directory.GetDirectories(dir))
                {
                    // Only files one level down inside subdirectories are checked; files directly
                    // in dir are not.
                    foreach (var subItem in Directory.GetFiles(item))
                    {
                        // Per-file try lets one failed delete leave the rest processed.
                        try
                        {
                            FileInfo file = new FileInfo(subItem);
                            // With days 30, a file last written 31 days ago is deleted.
                            if (file.LastWriteTime < DateTime.Now.AddDays(-days))
                            {
                                log.Info("日志文件已超期，删除该文件：" + subItem);
                                file.Delete();
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                        }
                    }
                }
            }
           
        }
    }
}
