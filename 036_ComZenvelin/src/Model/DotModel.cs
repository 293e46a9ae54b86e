using System;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;

namespace Com.Zenvelin.Model
{
    /// <summary>
    /// .
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DotModel
    {
        /// <summary>
        /// 系统启动以来生成的唯一客户端ID，用于日志串联
        /// </summary>
        [JsonProperty("runid")]
        private static string runid;

        /// <summary>
        /// .
        /// </summary>
        private long userId;

        /// <summary>
        /// .
        /// </summary>
        private int eqtype;

        /// <summary>
        /// .
        /// </summary>
        private string eqtypeId;

        /// <summary>
        /// .
        /// </summary>
        private int softType;

        /// <summary>
        /// A -1 here means no time was set. The constructor always replaces it.
        /// </summary>
        private long timestamp = -1;

        private int changeType;

        private string appVersion;

        private LoginType loginType;

        private DotOperaType operaType;

        private object state;

        /// <summary>
        /// Sent as "version" on every event unless a caller overrides it.
        /// </summary>
        private string version = "1";

        /// <summary>
        /// .
        /// </summary>
        private int envirType;

        private string operaId = string.Empty;

        /// <summary>
        /// One ID per process, shared by every event, so events from one run can be linked
        /// together.
        /// </summary>
        static DotModel()
        {
            // 初始化ID
            runid = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DotModel"/> class.
        /// .
        /// </summary>
        public DotModel()
        {
            // Every new instance, clones included, gets the time it was created.
            this.Timestamp = BasicUtil.GetTickTimes();
        }

        /// <summary>
        /// Gets or sets .
        /// 用户ID
        /// </summary>
        [JsonProperty("userId")]
        public long UserId { get => userId; set => userId = value; }

        /// <summary>
        /// Gets or sets .
        /// 设备类型: 1.盒子 2.一体机 3.PC
        /// </summary>
        [JsonProperty("eqtype")]
        public int Eqtype { get => eqtype; set => eqtype = value; }

        /// <summary>
        /// Gets or sets .
        /// 设备ID(用于区分设备)，以一体机为例，指机器序列号
        /// </summary>
        [JsonProperty("eqtypeId")]
        public string EqtypeId { get => eqtypeId; set => eqtypeId = value; }

        /// <summary>
        /// Gets or sets .
        /// 软件类型: 1.web端 2.云演示 3.小札 4.授课(目前不用凑)
        /// </summary>
        [JsonProperty("softType")]
        public int SoftType { get => softType; set => softType = value; }

        /// <summary>
        /// Gets or sets .
        /// 触发上报的时间戳
        /// </summary>
        [JsonProperty("timestamp")]
        public long Timestamp { get => timestamp; set => timestamp = value; }

        /// <summary>
        /// Gets or sets .
        /// 修改类型
        /// </summary>
        [JsonProperty("changeType")]
        public int ChangeType { get => changeType; set => changeType = value; }

        /// <summary>
        /// Gets or sets .
        /// 当前软件版本
        /// </summary>
        [JsonProperty("appVersion")]
        public string AppVersion { get => appVersion; set => appVersion = value; }

        /// <summary>
        /// Gets or sets .
        /// 登录类型
        /// </summary>
        [JsonProperty("loginType")]
        public LoginType LoginType { get => loginType; set => loginType = value; }

        /// <summary>
        /// Gets or sets .
        /// 用户操作类型
        /// </summary>
        [JsonProperty("operaType")]
        public DotOperaType OperaType { get => operaType; set => operaType = value; }

        /// <summary>
        /// Gets or sets .
        /// 状态值,不同操作类型值定义不同
        /// </summary>
        [JsonProperty("state")]
        public object State { get => state; set => state = value; }

        /// <summary>
        /// Gets or sets .
        /// 漏斗埋点版本
        /// </summary>
        [JsonProperty("version")]
        public string Version { get => version; set => version = value; }

        /// <summary>
        /// Gets or sets .
        /// 用户所用操作系统是32位系统(0)还是64位系统(1)
        /// </summary>
        [JsonProperty("envirType")]
        public int EnvirType { get => envirType; set => envirType = value; }

        /// <summary>
        /// 验证码上传 推送验证码直连状态再现login
        /// </summary>
        [JsonProperty("operaId")]
        public string OperaId { get => operaId; set => operaId = value; }

        /// <summary>
        /// Copies identity and session fields only. softType, operaType, envirType and operaId fall
        /// back to their defaults, and the timestamp is the new instance's creation time.
        /// </summary>
        internal DotModel Clone()
        {
            return new DotModel
            {
                userId = this.userId,
                eqtype = this.eqtype,
                eqtypeId = this.eqtypeId,
                changeType = this.changeType,
                appVersion = this.appVersion,
                loginType = this.loginType,
                state = this.state,
                version = this.version,
            };
        }
    }
}
