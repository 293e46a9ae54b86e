/*
 * Class-only marker attribute with a parameterless constructor that carries no data.
 */
using System;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// Plugin标识类
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public ModuleAttribute()
        { }

    }
}
