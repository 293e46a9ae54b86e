/*
 * Contract for one named action that turns an input string into output.
 */
namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// 操作模块接口
    /// </summary>
    public interface IOperaAction
    {
        string Name {  get; }

        string DisplayName { get; }

        string Run(string content);
    }
}
