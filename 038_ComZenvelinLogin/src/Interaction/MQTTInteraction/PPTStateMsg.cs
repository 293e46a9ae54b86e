using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.MQTTInteraction;
using Newtonsoft.Json;
using System;

namespace Com.Zenvelin.Login.Interaction.MQTTInteraction
{
    /// <summary>
    /// PPT状态通知消息
    /// </summary>
    internal class PPTStateMsg : ScreenMsgBase
    {
        [JsonProperty("data")]
        public PPTMsg PPTInfo { get; set; }
    }

    /// <summary>
    /// PPT播放方式
    /// 如：普通打开方式，通过Microsoft的PPT软件打开，
    /// 还有通过内部版本会议投屏软件里面自带的PPT播放器播放
    /// </summary>
    public enum PlayWay
    {
        /// <summary>
        /// 通过默认的Microsoft
        /// </summary>
        OpenPlay = 0,
        /// <summary>
        /// 通过内置的播放器播放
        /// </summary>
        DirectPlay
    }

    /// <summary>
    /// PPT使用模式
    /// </summary>
    public enum PPTMode
    {
        /// <summary>
        /// Opened and Played are single bits and OpenAndPlayed is their union (0x01 | 0x02 = 0x03),
        /// but PreparePlay (0x04) and PrepareOpen (0x05) are plain values, so this enum cannot be
        /// treated as flags: 0x05 is not Opened plus PreparePlay.
        /// </summary>
        None = 0x00,
        /// <summary>
        /// 打开
        /// </summary>
        Opened = 0x01,
        /// <summary>
        /// 播放
        /// </summary>
        Played = 0x02,
        /// <summary>
        /// 打开并播放
        /// </summary>
        OpenAndPlayed = 0x03,
        /// <summary>
        /// 准备播放
        /// </summary>
        PreparePlay = 0x04,
        /// <summary>
        ///  准备打开
        /// </summary>
        PrepareOpen = 0x05,
    }
    /// <summary>
    /// 保存本地文件信息实体
    /// </summary>
    public class PPTFileInformation : PPTInfo2App
    {
        /// <summary>
        /// 文件全路径
        /// </summary>
        public string FullPath
        {
            // Inherits the serialized Id, Name and MD5 from PPTInfo2App; the members added here
            // carry no JsonProperty names.
            get; set;
        }

        /// <summary>
        /// 当前的模式
        /// </summary>
        public PPTMode CurMode
        {
            get; set;
        }

        /// <summary>
        /// 请求来源
        /// </summary>
        public int RequestFrom
        {
            get; set;
        }

        /// <summary>
        /// 当前PPT页码信息
        /// </summary>
        public Info4Pipe CurPageInfo
        {
            get; set;
        }

        /// <summary>
        /// 当前播放类型
        /// </summary>
        public PlayWay CurPlayWay
        {
            // OpenPlay is 0, so a new instance defaults to opening through Microsoft PowerPoint.
            get; set;
        }

        /// <summary>
        /// 标记是否是MicrosoftOffice的PPT打开
        /// </summary>
        public bool? IsMicrosoftOpenPPT = null;

        /// <summary>
        /// 标记当前打开的PPT文件是否有宏
        /// </summary>
        public bool HasMacro
        {
            // A nullable field rather than a property, so null means it has not been determined
            // yet, distinct from false.
            get; set;
        }

        /// <summary>
        /// PPT应用程序标记
        /// </summary>
        public IntPtr PresentationHandle
        {
            // Zero (IntPtr.Zero) until a handle is assigned.
            get; set;
        }

        /// <summary>
        /// PPT文件标记
        /// </summary>
        public IntPtr PresentationFileHandle
        {
            get; set;
        }
    }
}
