namespace Com.Zenvelin.MateAddin.Models
{
    /// <summary>
    /// The numbers are fixed values and must not be renumbered.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// 0.登录检查
        /// </summary>
        isLogin = 0,

        /// <summary>
        /// 1.图库选择（扫图空间分享并打开）
        /// </summary>
        album = 1,

        /// <summary>
        /// 2.拍照分享（扫图空间分享并打开）
        /// </summary>
        takePhoto = 2,

        /// <summary>
        /// 3.取消操作
        /// </summary>
        cancel = 3,

        /// <summary>
        /// 4.白板扫图
        /// </summary>
        scan = 4,

        /// <summary>
        /// 5.图片识字
        /// </summary>
        recognizeWords = 5
    }
}
