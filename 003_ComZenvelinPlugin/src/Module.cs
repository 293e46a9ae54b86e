/*
 * Shared base for plugin modules. It holds icon, font-icon name and selection state as settable
 * properties, a logger shared by all modules, and equality keyed on ID.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace Com.Zenvelin.Plugin
{
    public delegate ImageSource GetImageFromResource(string reource);
    
    /// <summary>
    /// 基类
    /// </summary>
    public abstract partial class Module : IModule
    {
        /// <summary>
        /// 功能模块图标
        /// </summary>
        public ImageSource Icon { get; set; }

        /// <summary>
        /// 现图标名称
        /// </summary>
        public string FontIcon { get; set; }

        /// <summary>
        /// Static, so one logger named after Module serves every subclass.
        /// </summary>
        protected static log4net.ILog Logger { get; private set; } = log4net.LogManager.GetLogger(typeof(Module));
        /// <summary>
        /// 功能模块是否被选中
        /// </summary>
        public bool IsSelect { get; set; }

       
        public override int GetHashCode()
        {
            // A null ID yields -1, so all modules without an ID share one hash.
            return this.ID?.GetHashCode() ?? -1;
        }

        public override bool Equals(object obj)
        {
            // Equality compares hash codes only, so any object whose hash matches counts as equal;
            // null is never equal, since int compared with a null int? is false.
            return this.GetHashCode() == obj?.GetHashCode();
        }

     
    }
}
