/*
 * Abstract base for modules shown as main-window content. Subclasses supply the WPF element, image
 * icon and selection flag, and the base fixes the module type to Content. FontIcon picks its
 * resource key from FontIconValue and reads IsSelect on every access.
 */
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// 内容模块类，主界面的内容模块
    /// </summary>
    public abstract class ContentModule : Module, IContentModule
    {
        /// <summary>
        /// ui内容
        /// </summary>
        public abstract UIElement Content { get; }

        /// <summary>
        /// 模块的图标
        /// </summary>
        public abstract ImageSource Icon { get; }

        /// <summary>
        /// 是否被选中
        /// </summary>
        public abstract bool IsSelect { get; set; }

        public override ModuleType ModuleType => ModuleType.Content;

        /// <summary>
        /// 字体图标的资源键
        /// </summary>
        public virtual string FontIconValue { get; set; }

        /// <summary>
        /// 字体图标，选中时使用带 _selected 后缀的资源
        /// </summary>
        public virtual string FontIcon
        {
            get
            {
                if (IsSelect)
                {
                    // With FontIconValue "home", a selected module asks SR for "home_selected". If
                    // FontIconValue is null, the key becomes "_selected".
                    return SR.GetString(FontIconValue + "_selected");
                }
                // When not selected, the key is passed unchanged, including null.
                return SR.GetString(FontIconValue);
            }
        }
    }
}
