// 打开PPT的管道消息：资源库(004)、云盘(024)与登录程序(038)共用这一份
using System;
using EventCore;
using Newtonsoft.Json;
using Com.Zenvelin.DocumentsShow.Models;

namespace Com.Zenvelin.DataModel.NetMsgModel
{
    /// <summary>
    /// With OptIn, only members carrying JsonProperty go into the JSON, and the attribute strings
    /// are the wire names that every reader matches; renaming a C# property leaves the JSON
    /// unchanged, while editing a key string changes it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PPTDownloadFileMsg : EventData
    {
        [JsonProperty("id")]
        public long Id
        {
            set;
            get;
        }

        [JsonProperty("fileName")]
        public String FileName
        {
            set;
            get;
        }

        [JsonProperty("actualPath")]
        public String ActualPath
        {
            set;
            get;
        }

        [JsonProperty("state")]
        public State State
        {
            get;
            set;
        }

        [JsonProperty("iSource")]
        public int ISource
        {
            get;
            set;
        }

        [JsonProperty("progress")]
        public double Progress
        {
            get;
            set;
        }

        [JsonProperty("request")]
        public RequestType Request
        {
            get;
            set;
        }

        [JsonProperty("curDownMode")]
        public DownloadMode CurDownMode
        {
            get;
            set;
        }

        [JsonProperty("md5")]
        public string MD5
        {
            get;
            set;
        }

        /// <summary>
        /// The key keeps the spelling "cloudInitialied"; JSON that carries "cloudInitialized"
        /// instead leaves this property false after deserialization.
        /// </summary>
        [JsonProperty("cloudInitialied")]
        public bool CloudInitialied
        {
            get;
            set;
        }
        /// <summary>
        /// 消息唯一标识
        /// </summary>
        [JsonProperty("msgID")]
        public string MsgID
        {
            get;
            set;
        }
        /// <summary>
        /// 类型 0- 本地和云桌面 1-只有本地 2-只有云
        /// </summary>
        [JsonProperty("iType")]
        public int IType
        {
            get;
            set;
        } = 0;

        [JsonProperty("tokenUseful")]
        public bool TokenUseful { get; set; } = false;


        /// <summary>
        /// 云文件下载失败原因
        /// </summary>
        [JsonProperty("fileDownloadFailType")]
        public FailType FileDownloadFailType
        {
            get;
            set;
        } = FailType.DEFAULT;

        [JsonProperty("documentStates")]
        public OpenDocumentStates DocumentStates { get; set; }

        /// <summary>
        /// Every new instance gets a fresh GUID string as MsgID; Json.NET calls this constructor
        /// first, so a received message keeps the sender's MsgID only when the JSON carries msgID.
        /// </summary>
        public PPTDownloadFileMsg()
        {
            MsgID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Equality needs the same MsgID and then equal State, Id, ActualPath and FileName;
        /// Progress, MD5 and the other fields are ignored, so two snapshots of one download at 10%
        /// and 80% compare equal, while two messages built separately for the same file never do
        /// because their MsgIDs differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            PPTDownloadFileMsg msg = obj as PPTDownloadFileMsg;

            if (msg != null && msg.MsgID == this.MsgID)
            {
                if (msg.State == State && msg.Id == Id && msg.ActualPath == ActualPath && msg.FileName == FileName )
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Copies the listed properties one by one, including MsgID and the EventSource and
        /// EventTime inherited from EventData, so the copy equals the original under Equals until a
        /// compared property changes on either side.
        /// </summary>
        public PPTDownloadFileMsg Clone()
        {
            var pptFileMsg = new PPTDownloadFileMsg();
            pptFileMsg.ActualPath = ActualPath;
            pptFileMsg.CloudInitialied = CloudInitialied;
            pptFileMsg.CurDownMode = CurDownMode;
            pptFileMsg.State = State;
            pptFileMsg.EventSource = EventSource;
            pptFileMsg.ISource = ISource;
            pptFileMsg.EventTime = EventTime;
            pptFileMsg.FileName = FileName;
            pptFileMsg.Id = Id;
            pptFileMsg.MD5 = MD5;
            pptFileMsg.Progress = Progress;
            pptFileMsg.Request = Request;
            pptFileMsg.IType = IType;
            pptFileMsg.MsgID = MsgID;
            pptFileMsg.FileDownloadFailType = FileDownloadFailType;
            pptFileMsg.DocumentStates = DocumentStates;
            return pptFileMsg;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
