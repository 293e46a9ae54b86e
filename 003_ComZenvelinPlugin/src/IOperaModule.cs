/*
 * Module contract exposing its operations as a list of IOperaAction entries.
 */
using System.Collections.Generic;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// 操作模块接口
    /// </summary>
    public interface IOperaModule : IModule
    {
        List<IOperaAction> FunArray { get;  }
    }
}
