/*
 * Module kinds with fixed numeric values; the Window, Content and OperaModule bases each return
 * their own.
 */
namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// 功能模块类型枚举类
    /// </summary>
    public enum ModuleType
    {
       Window = 0,
        OperaModule = 1,
        Content = 2,
        ClassTool = 3
    }
}
