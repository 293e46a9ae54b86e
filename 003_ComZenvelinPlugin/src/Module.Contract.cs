using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// 模块
    /// </summary>
    public abstract partial class Module : INotifyPropertyChanged
    {
        /// <summary>
        /// 日志对象
        /// </summary>
        protected readonly log4net.ILog log;

        /// <summary>
        /// 构造函数
        /// </summary>
        public Module() {
            // GetType() gives the concrete subclass even here, so each module logs under its own
            // short class name.
            log = log4net.LogManager.GetLogger(GetType().Name);
        }

        /// <summary>
        /// 模块ID
        /// </summary>
        public abstract string Name { get; }
        /// <summary>
        /// 模块序号
        /// </summary>
        public abstract double Index { get; }
        /// <summary>
        /// 模块名称
        /// </summary>
        public abstract string DisplayName { get; }
        /// <summary>
        /// 模块类型
        /// </summary>
        public abstract ModuleType ModuleType { get; }
        /// <summary>
        /// 是否已初始化
        /// </summary>
        public abstract bool IsInit { get; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public abstract bool Init();
        /// <summary>
        /// 设置信息
        /// </summary>
        /// <param name="type">消息类型</param>
        /// <param name="info">信息</param>
        /// <returns></returns>
        public abstract string SetInfo(int type, string info);
        /// <summary>
        /// 取消初始化
        /// </summary>
        public abstract void UnInit();

        /// <summary>
        /// 设置模块问候器
        /// </summary>
        public virtual Func<int, string, string> ModulesHandler
        {
            set
            {
                modulesHandler = value;
            }
        }
        /// <summary>
        /// 当前模块ID
        /// </summary>
        public virtual string ID
        {
            get
            {
                // A Guid on the module class takes precedence over the assembly's, so several
                // modules in one assembly share an ID unless each class carries its own Guid.
                var guidAttribute = GetType().GetCustomAttribute(typeof(GuidAttribute));

                if (guidAttribute == null) guidAttribute = Assembly.GetAssembly(GetType()).GetCustomAttribute(typeof(GuidAttribute));
                // Requires a Guid on the class or its assembly; without either this throws.
                return (guidAttribute as GuidAttribute).Value;
            }
        }
        /// <summary>
        /// 当前模块版本
        /// </summary>
        public virtual string Version
        {
            get
            {
                // Read from the assembly, so all modules in one assembly report the same version;
                // empty when none is set.
                return Assembly.GetAssembly(GetType()).GetName().Version?.ToString() ?? "";
            }
        }

        private Func<int, string, string> modulesHandler;

        /// <summary>
        /// 通知属性更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eas"></param>
        public void SetPropretyChanged(object sender, string eas) {
            // Does nothing when no one has subscribed.
            if(PropertyChanged!=null)
                PropertyChanged(sender, new PropertyChangedEventArgs(eas));
        }

        /// <summary>
        /// 属性已更改事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 调用问候器
        /// </summary>
        /// <param name="type"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        protected string InvokeModules(int type, string info) { 
            // Returns null when no handler has been set.
            return modulesHandler?.Invoke(type,info);
        }
        /// <summary>
        /// 根据插件序号实现插件排序比较
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public int CompareTo(IModule c) {
            var i = 1;
            // A null module compares as smaller, so it sorts first.
            if (c == null) return i;

            if (Index > c.Index) i = 1;
            else if (Index == c.Index) i = 0;
            else i = -1;
            return i;
        }
    }
}
