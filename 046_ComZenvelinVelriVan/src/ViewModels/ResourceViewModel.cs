using Com.Zenvelin.Plugin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Com.Zenvelin.VelriVan.ViewModels
{
    /// <summary>
    /// 资源窗口：上方为资源模块(我的资源、资源库)，下方为本机目录(桌面及各本地磁盘，ResourceModule)
    /// </summary>
    public class ResourceViewModel : NotifyObject
    {
        private List<IContentModule> nativeModules;

        /// <summary>
        /// 主程序的内容模块，白板除外(资源窗口停靠在白板上)
        /// </summary>
        public List<IContentModule> Modules
        {
            get
            {
                ToolModules toolModules = ToolModules.Instances();
                return toolModules.ContentModules.FindAll(x => x != toolModules.MateModule);
            }
        }

        public List<IContentModule> NativeModules
        {
            get
            {
                if (nativeModules == null)
                {
                    nativeModules = new List<IContentModule>
                    {
                        new ResourceModule("桌面", "icon_nav_desktop", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory))
                    };
                    foreach (DriveInfo drive in DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed && x.IsReady))
                    {
                        nativeModules.Add(new ResourceModule(drive.Name.TrimEnd('\\'), "icon_nav_disk", drive.RootDirectory.FullName));
                    }
                }
                return nativeModules;
            }
        }

        public void Init()
        {
            RaisePropertyChanged("Modules", "NativeModules");
        }

        internal void UnInit()
        {
            nativeModules?.ForEach(x => x.UnInit());
        }
    }
}
