namespace RG.WPF.SolidGeometry.Constans
{
    /// <summary>
    /// 填充类型 按照优先级
    /// </summary>
    public enum FillType
    {
        /// <summary>
        /// Listed in priority order; All covers both faces and lines and is the default for
        /// SetBrushe.
        /// </summary>
        Page,//面
        Line,//线
        All,//面和线
        None,//不填充
        Temporary,//临时填充（白板选色）
    }
}
