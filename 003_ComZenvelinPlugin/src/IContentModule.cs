/*
 * Module contract for plugins that supply a WPF element as content.
 */
using System.Windows;

namespace Com.Zenvelin.Plugin
{
   /// <summary>
   /// 内容模块接口
   /// </summary>
    public interface IContentModule : IModule 
    {
        UIElement Content { get; }
    }
}
