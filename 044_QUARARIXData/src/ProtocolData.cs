/*
 * Lists command kinds and result states that protocol messages carry in cmd and status.
 */
namespace QUARARIX.Data
{
    /// <summary>
    /// 指令类型
    /// </summary>
    public enum CmdDataType
    {
        None,
        QUARARIX_State,
        QUARARIX_Info
    }

    public enum DataState
    {
        none,
        success,
        fail,
        refused
    }
}
