/*
 * Builds and holds one shared registry of modules: the mate and cloud modules first, then every
 * class carrying ModuleAttribute found in the DLLs of a plugin folder, then those in the running
 * assembly. Instances creates the registry lazily, loads the folder and publishes the registry
 * through GlobalConfig; UnInstances disposes it so that the next Instances call loads afresh. Each
 * module is kept once by ID in AllModules and, according to its ModuleType, in one typed list.
 * After loading, every module is wired to ModulesHandler and initialised on the UI thread, and the
 * user's token and data are pushed to the modules when a user is present.
 */
using Com.Zenvelin.Cloud;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Mate;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.MessageCenter;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using System.IO;

namespace Com.Zenvelin.VelriVan
{
    public class ToolModules : IDisposable
    {
        /// <summary>
        /// Single shared instance behind Instances and UnInstances; it is null until the first
        /// Instances call and again after UnInstances.
        /// </summary>
        static ToolModules toolModules;
        readonly ILog log = LogManager.GetLogger("ToolModules");
        /// <summary>
        /// Typed views filled by AddModules from each module's ModuleType; a registered module sits
        /// in at most one of these three lists.
        /// </summary>
        public List<IOperaModule> OperaModules { get; private set; }
        public List<IWindowModule> WindowModules { get; private set; }
        public List<IContentModule> ContentModules { get; private set; }
        /// <summary>
        /// Every registered module in load order; GetModule searches it, and Init, UnInit and
        /// CultureUpdate walk it.
        /// </summary>
        public List<IModule> AllModules { get; private set; }
        const string AltimeterId = "1153c296-fb85-4780-bce3-a885f287e3dc";
        const string MateId = "f7ccf7e0-3ce5-48e4-b7fa-b90fae0022af";
        private MateModule mateModule;
        public MateModule MateModule
        {
            get
            {
                // Created on first access, so each LoadFolder call registers this same instance
                // again.
                if (mateModule == null)
                {
                    mateModule = new MateModule();
                }
                return mateModule;
            }
        }

        private CloudModule cloudModule;
        public CloudModule CloudModule
        {
            get
            {
                if (cloudModule == null)
                {
                    cloudModule = new CloudModule();
                }
                return cloudModule;
            }
        }

        public ToolModules()
        {
            OperaModules = new List<IOperaModule>();
            WindowModules = new List<IWindowModule>();
            ContentModules = new List<IContentModule>();
            AllModules = new List<IModule>();
        }

        public static ToolModules Instances()
        {
            // Init runs before the instance is stored in GlobalConfig, so anything fetched from
            // there is already loaded and initialised.
            if (toolModules == null)
            {
                toolModules = new ToolModules();
                toolModules.Init();
                GlobalConfig.SetParams("ToolModules", toolModules);
            }
            return toolModules;
        }

        public static bool UnInstances()
        {
            if (toolModules != null)
            {
                // Clearing the field after Dispose makes the next Instances call build and load a
                // new registry.
                toolModules.Dispose();
                toolModules = null;
            }
            return true;
        }

        private void Init(string folderPath = "./Plugins")
        {
            LoadFolder(folderPath);
        }

        public bool LoadFolder(string folderPath = "./Plugins")
        {
            // Clearing first makes a reload replace the registry rather than append to it; the
            // built-in modules are then added before any plugin, so their IDs win.
            AllModules.Clear();
            WindowModules.Clear();
            OperaModules.Clear();
            ContentModules.Clear();
            AddModules(MateModule);
            AddModules(CloudModule);
            if (Directory.Exists(folderPath))
            {
                foreach (var fullPath in Directory.GetFiles(folderPath, "*.dll"))
                {
                    var file = new FileInfo(fullPath);
                    if (file.Exists)
                    {
                        try
                        {
                            // The DLL is loaded from the bytes read into memory; a file that fails
                            // to load is logged, and the remaining files still load.
                            var assembly = Assembly.Load(File.ReadAllBytes(file.FullName));
                            LoadAssembly(assembly);
                        }
                        catch (Exception e)
                        {
                            log.Info("加载插件文件失败：" + fullPath);
                            log.Error(e);
                        }
                    }
                }
            }
            // This assembly is scanned last, so any type here whose ID matches a plugin module is
            // dropped as a duplicate.
            LoadAssembly(Assembly.GetExecutingAssembly());
            ContentModules.Sort();
            InitModeuls();
            return true;
        }

        public bool LoadFile(string filePath)
        {
            return false;
        }

        public void Dispose()
        {
            // Modules are asked to UnInit in load order; the lists themselves are left unchanged.
            AllModules.ForEach(item => { item.UnInit(); });
        }

        public string ModulesHandler(int type, string content)
        {
            return null;
        }

        public void CultureUpdate()
        {
            // Each module is told that its DisplayName changed, so bound text is refreshed after a
            // culture change; a failure is logged without stopping the rest.
            AllModules.ForEach(item => 
            {
                try
                {
                    item.SetPropretyChanged(item, "DisplayName");
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            });
        }

        public IModule GetModule(string moduleId)
        {
            // Returns the first module whose ID matches, or null when none does.
            return AllModules.Find(x => x.ID == moduleId);
        }

        public IWindowModule GetAltimeter()
        {
            // Null when no module has this ID or when that module is not a window module.
            return GetModule(AltimeterId) as IWindowModule;
        }

        void LoadAssembly(Assembly assembly)
        {
            // Only classes are passed on; the Type overload of AddModules then keeps those marked
            // with ModuleAttribute.
            foreach (Type item in assembly.GetTypes())
            {
                if (item.IsClass)
                {
                    AddModules(item);
                }
            }
        }

        void AddModules(IModule module)
        {
            // The first registration of an ID wins; later modules with the same ID are logged by
            // name and dropped.
            if (AllModules.Find(x => x.ID == module.ID) != null)
            {
                log.Info("组件已经添加了：" + module.Name);
                return;
            }
            // A ModuleType outside these three cases lands in AllModules only.
            switch (module.ModuleType)
            {
                case ModuleType.Window:
                    WindowModules.Add(module as IWindowModule);
                    break;
                case ModuleType.Content:
                    ContentModules.Add(module as IContentModule);
                    break;
                case ModuleType.OperaModule:
                    OperaModules.Add(module as IOperaModule);
                    break;
            }
            AllModules.Add(module);
        }

        void AddModules(Type type)
        {
            // Types without ModuleAttribute are ignored; marked types are built with their
            // parameterless constructor.
            var moduleAttribute = type.GetCustomAttribute<ModuleAttribute>();
            if (moduleAttribute == null)
            {
                return;
            }
            var instance = Activator.CreateInstance(type);
            var module = instance as IModule;
            AddModules(module);
        }


        void InitModeuls()
        {
            // When called off the UI thread, the whole method reruns synchronously through the
            // dispatcher, so module Init always runs on the UI thread.
            if (!Application.Current.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { InitModeuls(); }));
                return;
            }
            AllModules.ForEach(item =>
            {
                try
                {
                    // Each module gets the handler before Init, so it can use the handler while
                    // initialising; if one module throws, the error is logged and the loop carries
                    // on.
                    item.ModulesHandler = ModulesHandler;
                    item.Init();
                    log.Info(string.Format("插件名称：{0},版本：{1}，唯一ID：{2}", item.DisplayName, item.Version, item.ID));
                }
                catch (Exception e) 
                {
                    log.Error(e);
                }
                DispatcherHelper.DoEvents();
            });
            try
            {
                // Only when a user is logged in are the token and the user info, serialised as
                // JSON, sent on to the modules.
                if (!GlobalProperty.Instance.UserInfo.IsEmpty())
                {
                    ModuleMsgTask.Instances().SendToken(GlobalProperty.Instance.Token);
                    ModuleMsgTask.Instances().SendUserToModule(JsonConvert.SerializeObject(GlobalProperty.Instance.UserInfo));
                } 
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }
    }
}
