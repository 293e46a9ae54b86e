namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Chooses DPI type.
    /// </summary>
    public enum DpiType
    {
        /// <summary>
        /// Effective DPI.
        /// </summary>
        Effective = 0,

        /// <summary>
        /// Angular DPI.
        /// </summary>
        Angular = 1,

        /// <summary>
        /// Raw DPI.
        /// </summary>
        Raw = 2
    }

}
