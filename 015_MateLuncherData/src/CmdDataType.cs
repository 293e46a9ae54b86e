namespace MateLuncher.Data
{
    /// <summary>
    /// 命令Id
    /// 当值小于1000时,serviceid值为0,设备id值小于2048保留
    /// </summary>
    public enum CmdDataType
    {
        /// <summary>
        /// Names go on the wire through the converters, and numbers go when sent as digits, so
        /// renaming or renumbering a member changes the protocol. The last member, turbo_region, is
        /// 67. Appending new commands at the end keeps existing numbers unchanged. None is what
        /// CmdDataTypeConverter falls back to.
        /// </summary>
        None = 0,
        /// <summary>
        /// 保活
        /// </summary>
        keeplive = 1,
        /// <summary>
        /// An unnumbered member takes the previous value plus one: keeplive_ack is 2, sch_info 3
        /// and sch_operation 4.
        /// </summary>
        keeplive_ack,
        /// <summary>
        /// 设备信息,SCH设备信息获取
        /// </summary>
        sch_info,
        sch_operation,
        /// <summary>
        /// The explicit 5 matches the running count, so inserting a member above would give two
        /// names the value 5.
        /// </summary>
        scc_info = 5,
        /// <summary>
        /// Ewit屏幕信息,获取SCC当前信号状态
        /// </summary>
        screen_state,
        /// <summary>
        /// Ewit Streaming 模式控制
        /// </summary>
        Streaming_cmd,
        /// <summary>
        /// SIM音视频的多适配状态
        /// </summary>
        Streaming_status,
        /// <summary>
        /// SCC的多适配状态
        /// </summary>
        scc_streaming_status,

        //SIM Control
        window_ctrl = 10,
        /// <summary>
        /// This is 11; each *_ack is its request plus one, for example toast 12 and toast_ack 13.
        /// </summary>
        window_ctrl_ack,
        toast = 12,
        toast_ack,
        rtsp_url = 14,
        rtsp_url_ack = 15,
        window_switch = 16,
        window_switch_ack = 17,
        video_source = 18,
        video_source_ack = 19,

        //SIM 切换多组合视图
        multi_screen = 20,

        sim_control = 21,
        ops_info = 22,
        /// <summary>
        /// ftp_open is 23 and fills the gap before upgrade = 24.
        /// </summary>
        ftp_open,
        upgrade = 24,
        /// <summary>
        /// 获取升级状态
        /// </summary>
        upgrade_GET = 25,
        /// <summary>
        /// 握手
        /// </summary>
        shakehand = 26,
        /// <summary>
        /// 文件下载
        /// </summary>
        download = 27,
        /// <summary>
        /// 文件下载
        /// </summary>
        downloadreport = 28,
        ai = 29,
        double_track = 30,
        SetExtend = 31,
        uclass_control = 32,
        /// <summary>
        /// uclass_operation through uclass_local_sch run from 33 to 37 and meet the explicit 38.
        /// </summary>
        uclass_operation,
        uclass_common,
        uclass_ip,
        uclass_ip_reset,
        uclass_local_sch,
        uclass_bind_info = 38,
        on_line = 39,
        /// <summary>
        /// Counting on from 39 gives forward_error 40, show_main 41, ComState 42, ClassroomType 43
        /// and ModuleUI 44, so AppInfo = 45 follows on.
        /// </summary>
        forward_error,
        show_main,
        ComState,
        ClassroomType,

        ModuleUI,
        #region 插件
        //获取一些程序相关信息
        AppInfo = 45,
        #endregion

        #region 板书系列

        /// <summary>
        /// 获取板书路径
        /// </summary>
        wb_get_info = 46,
        /// <summary>
        /// 播放书写AP
        /// </summary>
        wifi_ap_open = 47,
        /// <summary>
        /// 关闭书写AP
        /// </summary>
        wifi_ap_close,
        /// <summary>
        /// 开始写板书
        /// </summary>
        wb_start,
        /// <summary>
        /// 停止写板书
        /// </summary>
        wb_stop,
        /// <summary>
        /// 开始加速书写
        /// </summary>
        turbo_start,
        /// <summary>
        /// 快速书写停止画线
        /// </summary>
        turbo_stop,
        //快速书写保活指令
        turbo_keepalive,
        //enwrite 渲染开始前清除数据
        turbo_clear,
        /// <summary>
        /// 笔类型轨迹设置命令
        /// </summary>
        turbo_stylusType,
        //enwrite 板书占用查询接口
        turbo_query,
        /// <summary>
        /// 快速书写停止，但CAN轨迹数据缓存socket关闭
        /// </summary>
        turbo_stop_line,
        #endregion
        #region 多教室信息查询
        /// <summary>
        /// 请求老师机侧边栏用户信息
        /// </summary>
        queryUserInfo,
        /// <summary>
        /// 主板同步老师用户信息
        /// </summary>
        syncUserInfo,
        /// <summary>
        /// 教室模式控制命令
        /// </summary>
        mode_change,
        #endregion

        #region 遥控器相关
        /// <summary>
        /// 遥控器心跳包，包括电量，音量状态等
        /// </summary>
        remote_app_heart,
        /// <summary>
        /// 遥控器状态查询
        /// </summary>
        remote_app_query,
        /// <summary>
        /// 遥控器普通操作
        /// </summary>
        remote_app_action,
        /// <summary>
        /// 遥控器固件更新操作
        /// </summary>
        remote_app_update,
        /// <summary>
        /// 遥控器文件操作
        /// </summary>
        remote_app_file,
        #endregion

        /// <summary>
        /// 发送轨迹跳转间隔
        /// </summary>
        turbo_skip,
        /// <summary>
        /// 快速书写板书区域信息
        /// </summary>
        turbo_region,

    }
}
