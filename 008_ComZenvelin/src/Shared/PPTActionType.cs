using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Com.Zenvelin.Login.Interaction.Net.NetMsgModel
{
    /// <summary>
    /// PPT动作类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PPTActionType
    {
        /// <summary>
        /// 学生播放（老师发送的动作）
        /// </summary>
        Played = 0,
        /// <summary>
        /// 学生停止播放（老师发送的动作）
        /// </summary>
        StopPlayed,
        /// <summary>
        /// 学生连接管道（老师不能发）
        /// </summary>
        PipeConnected,
        /// <summary>
        /// 学生管道预断开（老师不能发）
        /// </summary>
        PipePreDisconnect,
        /// <summary>
        /// 学生的页变化（老师不能发）
        /// </summary>
        Paged,
        /// <summary>
        /// 老师翻页（学生不能发）
        /// </summary>
        Page,
        /// <summary>
        /// 学生播放（学生发送的动作）
        /// </summary>
        Play,
        /// <summary>
        /// 学生停止播放（学生发送的动作）
        /// </summary>
        StopPlay,
        /// <summary>
        /// 学生的打开（学生发送的动作）
        /// </summary>
        Opened,
        /// <summary>
        /// 学生的关闭（学生发送的动作）
        /// </summary>
        Closed,
        /// <summary>
        /// 翻下一页请求（学生端发送）
        /// </summary>
        Next,
        /// <summary>
        /// 学生播放时翻上一页请求（学生端发送）
        /// </summary>
        Previous,
        /// <summary>
        /// 学生的翻页效果（学生发送的动作）
        /// </summary>
        Nexted,
        /// <summary>
        /// 学生的翻页效果（学生发送的动作）
        /// </summary>
        Pred,
        /// <summary>
        /// PPT发生变化
        /// </summary>
        Changed,

        /// <summary>
        /// 请求当前页信息（老师）
        /// </summary>
        RequestInfo,
        /// <summary>
        /// 响应当前页信息（学生）
        /// </summary>
        ResoponseInfo,

        // 异常关闭通知
        ExceptionClosed,


        /// <summary>
        /// 当打开了一个PPT进行活动中请求PPT状态
        /// </summary>
        Active,

        /// <summary>
        /// Serialized by name through StringEnumConverter; renaming a member changes the string
        /// both sides must agree on, while appending keeps earlier names intact.
        /// </summary>
        Saved
    }
}
