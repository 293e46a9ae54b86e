namespace RG.WPF.Chemist.Enums
{
    /// <summary>
    /// 桥的类型
    /// </summary>
    public enum BridgeType
    {
        /// <summary>
        /// 上桥
        /// </summary>
        UpBridge,
        /// <summary>
        /// 下桥
        /// </summary>
        DownBridge,
    }
}
