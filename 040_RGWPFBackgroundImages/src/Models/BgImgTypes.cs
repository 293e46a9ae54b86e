namespace RG.WPF.BackgroundImages.Models
{
    /// <summary>
    /// 背景图类型
    /// </summary>
    public enum BgImgTypes
    {
        /// <summary>
        /// 五线谱
        /// </summary>
        Stave,
        /// <summary>
        /// 英语四线格
        /// </summary>
        Letter,
        /// <summary>
        /// Matts格
        /// </summary>
        Matts,
        /// <summary>
        /// Matts字母格
        /// </summary>
        MattsLetter,
    }
}
