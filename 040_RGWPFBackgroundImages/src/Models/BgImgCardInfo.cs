namespace RG.WPF.BackgroundImages.Models
{
    /// <summary>
    /// 背景图卡片保存的信息
    /// </summary>
    public class BgImgCardInfo
    {
        /// <summary>
        /// 背景图类型
        /// </summary>
        public BgImgTypes BgImgType { get; set; }
        /// <summary>
        /// 背景图页面序列化后的json
        /// </summary>
        public string BgImgCardViewInfo { get; set; }
    }
}
