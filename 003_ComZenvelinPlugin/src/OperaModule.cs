/*
 * OperaAction wraps a string-to-string delegate with a name and an optional display name. The
 * abstract operation-module base fixes its type to OperaModule and leaves icon, font icon and
 * selection to subclasses. FunArray is null unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// 操作模块的动作类
    /// </summary>
    public class OperaAction : IOperaAction
    {
        private readonly Func<string, string> func;

        public OperaAction(Func<string, string> func, string name, string displayName = null)
        {
            this.func = func;
            this.Name = name;
            // When omitted, DisplayName stays null; it does not fall back to Name.
            this.DisplayName = displayName;
        }

        public string Name { get; set; }

        public string DisplayName { get; private set; }

        public string Run(string content)
        {
            // A null delegate makes Run return null instead of throwing.
            if (func!=null)
            {
                return func(content);
            }
            return null;
        }
    }
    /// <summary>
    /// 操作模块基类
    /// </summary>
    public abstract class OperaModule : Module, IOperaModule
    {
        /// <summary>
        /// 返回模块执行的函数数组
        /// </summary>
        public virtual List<IOperaAction> FunArray => null;

        public override ModuleType ModuleType => ModuleType.OperaModule;
        /// <summary>
        /// These abstract members hide Module's same-named properties. Because the class lists
        /// IOperaModule itself, calls through the interface reach these members.
        /// </summary>
        public abstract ImageSource Icon { get; }
        public abstract string FontIcon { get; }
        public abstract bool IsSelect { get; set; }
    }
}
