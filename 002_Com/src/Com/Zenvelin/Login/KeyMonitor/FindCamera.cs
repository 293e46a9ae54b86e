using System;

namespace Com.Zenvelin.Login.KeyMonitor
{
    /// <summary>
    /// 识别到摄像头数据到达时的回调
    /// </summary>
    /// <param name="id">标识</param>
    /// <param name="userData">自定义数据</param>
    public delegate void ELOAM_ARRIVALCALLBACK(IntPtr video, int id, IntPtr userData);

    /// <summary>
    /// 设备连接回调
    /// </summary>
    /// <param name="video">摄像头句柄</param>
    /// <param name="videoId"> 设备编号</param>
    /// <param name="view">播放器句柄</param>
    /// <param name="viewId">显示器编号</param>
    /// <param name="userData">自定义数据</param>
    public delegate void ELOAM_ATTACHCALLBAK(IntPtr video, int videoId, IntPtr view, int viewId, IntPtr userData);

    /// <summary>
    /// 设备改变时的回调
    /// </summary>
    /// <param name="type">摄像头类型</param>
    /// <param name="idx">摄像头类型编号</param>
    /// <param name="dbt">枚举类型</param>
    public delegate void ELOAM_DEVCHANGECALLBACK(int type, int idx, int dbt, IntPtr userData);

    /// <summary>
    /// 设备回调
    /// </summary>
    /// <param name="dbt">新到或撤销的设备的枚举类型</param>
    public delegate void ELOAM_HIDDEVCALLBACK(int dbt, IntPtr userData);

    /// <summary>
    /// 识别到变化时的回调,有插上或者拔出
    /// </summary>
    /// <param name="dbt">新到或撤销的设备的枚举类型</param>
    public delegate void ELOAM_IDCARDCHANGECALLBACK(int dbt, IntPtr userData);

    /// <summary>
    /// 识别到移动物体时的回调
    /// </summary>
    /// <param name="video">摄像头句柄</param>
    /// <param name="id">标识</param>
    public delegate void ELOAM_MOVEDETECCALLBACK(IntPtr video, int id, IntPtr userData);

    /// <summary>
    /// 手势触摸事件回调
    /// </summary>
    public delegate void ELOAM_TOUCHCALLBACK(IntPtr video, IntPtr userData);
}
