/*
 * Three resource states; NeedDownloaded, value 0, is the default.
 */
namespace Com.Zenvelin.WhiteBoard.Enums {
    /// <summary>
    /// 课件资源的状态
    /// </summary>
    public enum ResourcesStatus {
        NeedDownloaded,
        Downloaded,
        NeedUpdate
    }
}
