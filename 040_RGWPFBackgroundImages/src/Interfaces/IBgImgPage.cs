namespace RG.WPF.BackgroundImages.Interfaces
{
    /// <summary>
    /// 背景图页面（卡片中承载的平铺图像）
    /// </summary>
    public interface IBgImgPage
    {
        /// <summary>
        /// 依据深浅色模式修改颜色
        /// </summary>
        /// <param name="isDeepColorMode">是否为深色模式</param>
        /// <returns>是否修改成功</returns>
        bool ChangeColor(bool isDeepColorMode);

        /// <summary>
        /// 依据保存的json还原页面属性
        /// </summary>
        /// <param name="json">页面序列化后的json</param>
        void UpdateUI(string json);
    }
}
