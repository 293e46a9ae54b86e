namespace MateLuncher.Data
{
    /// <summary>
    /// Written by name. none is the zero default, but the envelopes leave Status null when it is
    /// unset.
    /// </summary>
    public enum DataState
    {
        none,
        success,
        fail,
        /// <summary>
        /// Ewit 的stream模式选择,拒绝其他服务请求状态
        /// </summary>
        refused
    }
}
