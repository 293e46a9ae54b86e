using System;
using System.Windows.Media;
namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// 插件模块类
    /// </summary>
    public interface IModule : IComparable<IModule>
    {

        /// <summary>
        /// 功能模块ID
        /// </summary>
        string ID { get;}

        /// <summary>
        /// 功能模块名称
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 功能模块版本号
        /// </summary>
        string Version { get;   }
        /// <summary>
        /// 功能模块图标
        /// </summary>
        ImageSource Icon { get; }

        /// <summary>
        /// 字体iconName
        /// </summary>
        string FontIcon { get; }

        /// <summary>
        /// 功能模块类型
        /// </summary>
        ModuleType ModuleType { get;  }
        /// <summary>
        /// 模块显示名称
        /// </summary>
        string DisplayName { get; }
        /// <summary>
        /// 插件序号
        /// </summary>
        double Index { get;  }
        /// <summary>
        /// 插件调用方法
        /// </summary>
        Func<int, string, string> ModulesHandler { set; }

        /// <summary>
        /// 功能模块是否被选中
        /// </summary>
        bool IsSelect { get; set; }

        /// <summary>
        /// 功能模块是否已初始化
        /// </summary>
        bool IsInit { get; }

        /// <summary>
        /// 功能模块初始化
        /// </summary>
        /// <returns></returns>
        bool Init();

        /// <summary>
        /// 功能模块释放资源
        /// </summary>
        void UnInit();

        /// <summary>
        /// 改变模块信息
        /// 主程序会在加载完模块后调用
        /// </summary>
        /// <param name="type">类型值用枚举InfoItem的值</param>
        /// <param name="info">发送给模块的信息</param>
        /// <returns>模块返回的string信息</returns>
        string SetInfo(int type, string info);

        /// <summary>
        /// 设置设置事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eas">属性名</param>
        void SetPropretyChanged(object sender ,string eas);
    }
}
