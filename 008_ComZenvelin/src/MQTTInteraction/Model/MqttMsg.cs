/*
 * Base class for MQTT JSON messages. Because serialization is opt-in, only messageId and, when not
 * None, commandType reach the JSON; PushTopic, ResendTimes and Time stay local. The id is created
 * lazily on first read, so a message serialised without one gets a fresh id. MqttType lists the
 * command codes, several of them under a second, Chinese name that shares the value.
 */
using System;
using Newtonsoft.Json;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.MQTTInteraction.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MqttMsg
    {
        private string messageId = "";
        public MqttMsg() { }
        public MqttMsg(string defaultTopic)
        {
            this.defaultTopic = defaultTopic;
        }

        /// <summary>
        /// Read by PushTopic whenever no explicit topic was set; the parameterless constructor
        /// leaves it empty.
        /// </summary>
        readonly string defaultTopic = "";
        private string pushTopic = "";
        [JsonProperty(PropertyName = "messageId", Order = 0)]
        public string MessageId
        {
            get
            {
                // A missing id becomes a new GUID in N format, 32 hex digits without hyphens, and
                // is kept, so repeated reads and ToString agree; an empty id read from incoming
                // JSON is replaced the same way.
                if (string.IsNullOrEmpty(messageId)) { messageId = Guid.NewGuid().ToString("N"); }
                return messageId;
            }
            set { messageId = value; }
        }

        private MqttType commandType = MqttType.None;

        /// <summary>
        /// Ignore leaves commandType out of the JSON when it is None (0), and JSON without it reads
        /// back as None.
        /// </summary>
        [JsonProperty(PropertyName = "commandType", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public MqttType CommandType
        {
            get { return commandType; }
            set { commandType = value; }
        }

        public string PushTopic
        {
            get
            {
                // Setting PushTopic to null or empty falls back to the constructor's default
                // topic.
                if (string.IsNullOrEmpty(pushTopic)) return defaultTopic;
                return pushTopic;
            }
            set { pushTopic = value; }
        }

        private int resendTimes;

        public int ResendTimes { get { return resendTimes; } }

        private long time = BasicUtil.ConvertDateTimeToLong(DateTime.Now);
        public long Time { get { return time; } }

        /// <summary>
        /// Called once per send attempt: refreshes Time and adds one to ResendTimes; RestTime
        /// clears only the count and leaves Time as it is.
        /// </summary>
        public void UpdateSendTime()
        {
            time = BasicUtil.GetTickTimes();
            resendTimes++;
        }
        public void RestTime()
        {
            resendTimes = 0;
        }

        public override string ToString()
        {
            // Returns the opt-in JSON with messageId first because of its Order of 0; reading
            // MessageId here fixes the id if none was set yet.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Defaults to MessageId; subclasses may override it to key messages differently.
        /// </summary>
        public virtual string KeyId
        {
            get { return MessageId; }
        }
    }

    /// <summary>
    /// Newtonsoft writes enums as numbers by default, so sender and receiver must agree on the
    /// codes rather than the names; where two names share a value, such as GetLog and 日志记录 (both
    /// 70), ToString may return either name.
    /// </summary>
    public enum MqttType
    {
        None = 0,
        ScreenLogin = 1,
        FileListChanged = 10, //文件相关的链接统一为10，增加大的数量
        Page = 11,
        Shape = 12,
        CreateFile = 13,
        DeleteFile = 14,
        RenameFile = 15,
        FileAttr = 16,
        ClientAnswer = 19,
        Operator = 20,
        UploadCloudFile = 21,
        CreateClouddFile = 22,
        DeleteCloudFile = 23,
        RenameCloudFile = 24,
        MoveCloudFile = 25,
        GetLog = 70,
        UserLogin = 91,
        UserLogout = 92,
        MqClientLogin = 93,
        MqClientLogout = 94,
        UserKicked = 95,
        TokenInvalid = 96,
        UserAnotherLogin = 97,
        ClientAnotherLogin = 98,
        DeleteUser = 99,
        Other_MobileLogin = 100, //手机端登录
        CurstomType = 1000,

        /// <summary>
        /// App下载课堂要资源向投屏端请求
        /// </summary>
        InfoRequesedFromApp = 1001,
        /// <summary>
        /// 投屏端应答App端的请求
        /// </summary>
        InfoResponseFromScreen = 1002,
        /// <summary>
        /// 课堂已结束
        ///  提示用户课堂已结束
        /// </summary>
        AfterClass = 1003,

        PPTStartPlay2App = 1004,
        PPTStopPlay2App = 1005,
        RemoteOperation = 2001, //远程操控
        CommandResponse = 2002, //操控命令应答
        PPTCommand = 2003, //PPT操控命令
        PubPPTState = 2004, //发布PPT播放状态
        PhotoTransport = 2007, //图片传输
        PhotoTransportNew = 2008, //图片传输
        PhotoTransportState = 2009, //图片状态消息
        DocumentCommand = 2010, //文档控制命令

        //互动课堂消息，按名称(字符串)传输
        mt_saveInteractionInfo = 3001,
        mt_updateInteractionInfo = 3002,
        mt_updatePageInfo = 3003,
        PushMessage = 3004,
        InitialMessage = 3005,
        FinalMessage = 3006,
        AcceptMessageEnd = 3007,

        //登录程序(LoginMain)与移动端之间的消息，同一消息的中文名
        日志记录 = GetLog,
        移动端截屏 = InfoRequesedFromApp,
        截屏 = InfoResponseFromScreen,
        移动端下课 = AfterClass,
        //指定客户端下课(按消息里的clientId)
        移动端下课_指定CLIENT = 1006,
        //由ExecuterManager按[Class(消息号)]交给执行器的移动端命令
        截屏_启动scrcpy = 2011,
        画中画_请求启动 = 2012,
        投屏通知启动投屏 = 2013,
        程序分享_视频请求 = 2014,
        程序分享_停止视频 = 2015,
    }
}
