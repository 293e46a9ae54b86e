using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Security.Principal;

namespace Com.Zenvelin.DataModel
{
    /// <summary>
    /// Container only; every message type and model is nested here. Enums marked with
    /// StringEnumConverter are written by member name, so renaming a member changes the JSON both
    /// processes exchange, while reordering members does not. Reading also accepts a bare number.
    /// SlideShowBegin, SlideShowEnd and PPTSyncCloud exist in both direction enums with the same
    /// names. The direction is told by which property carries them, PPTMsgType or MateAddinMsgType,
    /// not by the name. Enums without the converter, such as WindowsBuiltInRole, are written as
    /// numbers.
    /// </summary>
    public class PPTMateAddinMsgModels
    {
        #region 主进程关系枚举

        /// <summary>
        /// 主进程定义的消息类型的枚举
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum MateAddinToPPTMsgTypes
        {
            /// <summary>
            /// 放映开始
            /// </summary>
            SlideShowBegin,

            /// <summary>
            /// 放映结束
            /// </summary>
            SlideShowEnd,

            /// <summary>
            /// 开始加载缩略图
            /// </summary>
            StartLoadPPTThums,

            /// <summary>
            /// 结束加载缩略图
            /// </summary>
            StopLoadPPTThums,

            /// <summary>
            /// 插入课堂工具
            /// </summary>
            InsertClassTool,

            /// <summary>
            /// 撤销课堂工具
            /// </summary>
            CancelClassTool,

            /// <summary>
            /// 白板改变PPT页面
            /// </summary>
            WhiteBoardChangePage,

            /// <summary>
            /// 最大显示和激活状态
            /// </summary>
            PPTMaxShowAndActive,

            /// <summary>
            /// 云盘同步请求
            /// </summary>
            PPTSyncCloud,

            /// <summary>
            /// UAC 设置PPT主窗口
            /// </summary>
            UACSetOwner,

            /// <summary>
            /// 已显示工具栏的悬浮提示窗口
            /// </summary>
            ShownToolbarHideTip,

            /// <summary>
            /// 白板窗口关闭(结束放映)
            /// </summary>
            WhiteboardWin__Close,

            /// <summary>
            /// 白板工具栏已隐藏
            /// </summary>
            WhiteBoard_ToolHide,

            /// <summary>
            /// 白板窗口从最小化恢复显示
            /// </summary>
            WhiteBoardWin_WhiteboardShow,

            /// <summary>
            /// 取消保存到云(本地文件)
            /// </summary>
            SaveToFileCancel,

            /// <summary>
            /// PPT插件的叫法：开始加载缩略图(同 StartLoadPPTThums)，Message为页下标，PPT从这一页起导出缩略图
            /// </summary>
            PPTThumChangePage = StartLoadPPTThums,

            /// <summary>
            /// PPT插件的叫法：结束加载缩略图(同 StopLoadPPTThums)，PPT停止导出
            /// </summary>
            PPTCurr = StopLoadPPTThums,

            /// <summary>
            /// PPT插件的叫法：云盘同步请求(同 PPTSyncCloud)
            /// </summary>
            PPTSaveToCloud = PPTSyncCloud,

            /// <summary>
            /// PPT插件的叫法：已显示工具栏的悬浮提示窗口(同 ShownToolbarHideTip)
            /// </summary>
            CompletedAction = ShownToolbarHideTip
        }

        /// <summary>
        /// UAC 设置主窗口的类型
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum UACSetOwnerTypes
        {
            /// <summary>
            /// 无
            /// </summary>
            None = 0,

            /// <summary>
            /// PPT编辑窗口
            /// </summary>
            PPTEditWindow = 1,

            /// <summary>
            /// PPT放映窗口
            /// </summary>
            PPTSlideShowWindow = 2,

            /// <summary>
            /// PPT插件的叫法：放映窗口(同 PPTSlideShowWindow)
            /// </summary>
            SetToPPT = PPTSlideShowWindow,

            /// <summary>
            /// PPT插件的叫法：编辑窗口(同 PPTEditWindow)
            /// </summary>
            SetToPPTMain = PPTEditWindow,
        }

        #endregion 主进程关系枚举

        #region 教学黑板关系枚举

        /// <summary>
        /// 教学黑板定义的消息类型的枚举
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum PPTToMateAddinMsgTypes
        {
            /// <summary>
            /// 开启教学黑板Exe
            /// </summary>
            StartMateAddinExe,

            /// <summary>
            /// 关闭教学黑板
            /// </summary>
            AddInShutdown,

            /// <summary>
            /// Presentation 打开成功后调用
            /// </summary>
            AfterPresentationOpen,

            /// <summary>
            /// Presentation 关闭前调用
            /// </summary>
            PresentationClose,

            /// <summary>
            /// Presentation 关闭成功后调用
            /// </summary>
            PresentationCloseFinal,

            /// <summary>
            /// Presentation 保存成功后调用
            /// </summary>
            PresentationSave,

            /// <summary>
            /// SlideShow开始
            /// </summary>
            SlideShowBegin,

            /// <summary>
            /// SlideShow第一页之后继续到下一页
            /// </summary>
            SlideShowOnNext,

            /// <summary>
            /// SlideShow上一页
            /// </summary>
            SlideShowOnPrevious,

            /// <summary>
            /// SlideShow除第一页下一页
            /// </summary>
            SlideShowNext,

            /// <summary>
            /// SlideShow除第一页下一页, 清理动画后进入下一页
            /// </summary>
            SlideShowNextClearAutm,

            /// <summary>
            /// 确认进入下一页, older SlideShowNextIndexChange
            /// </summary>
            SlideShowNextIndexChange,

            /// <summary>
            /// SlideShow结束
            /// </summary>
            SlideShowEnd,

            /// <summary>
            /// PowerPoint容器窗口句柄
            /// </summary>
            ContainerHwndToMate,

            /// <summary>
            /// 兼容低版本, 可用于触发进度同步
            /// </summary>
            AddShapeInfo,

            /// <summary>
            /// 普通形状信息同步
            /// </summary>
            AddNativeShapeInfo,

            /// <summary>
            /// 检查是否需要显示工具栏隐藏气泡提示
            /// </summary>
            CheckNeedShowToolbarHideTip,

            /// <summary>
            /// 设置缩略图集
            /// </summary>
            SetPPTThumbsToMate,

            /// <summary>
            /// 展示和隐藏白板
            /// </summary>
            ShowOrHideWhiteBoard,

            /// <summary>
            /// 课堂工具展示
            /// </summary>
            ShowClassTool,

            /// <summary>
            /// 隐藏缩略图加载动画
            /// </summary>
            HideThumbsLoading,

            /// <summary>
            /// 退出全屏
            /// </summary>
            ReturnToDesk,

            /// <summary>
            /// PPT云同步服务 (只处理教师使用PPT)
            /// </summary>
            PPTSyncCloud,

            /// <summary>
            /// 提示SlideShow进程 出现幻灯片链接或者视频问题窗口
            /// </summary>
            SlideBeginShowProblemWindow,

            /// <summary>
            /// 无消息(登录程序只拉起教学黑板，不转发)
            /// </summary>
            None,

            /// <summary>
            /// 保存到我的资源：开始上传, 显示进度
            /// </summary>
            DoProgress,

            /// <summary>
            /// 保存到我的资源：另存结果与同步进度
            /// </summary>
            SaveAsFile,

            /// <summary>
            /// PPT插件的叫法：开启教学黑板(同 StartMateAddinExe)
            /// </summary>
            AboutToMateAddInStartUp = StartMateAddinExe
        }

        #endregion 教学黑板关系枚举

        #region 前置模型

        /// <summary>
        /// PPT向教学黑板发送的信息
        /// </summary>
        public class PPTToMateAddinMsgModel : DataModel
        {
            /// <summary>
            /// 消息对象的唯一标识(Format=Guid.ToString())
            /// PPT进程可以随意指定此标识, 当发送方的标识与消费方的标识不同时, 消费方才不会做反向消息。
            /// 当消费方回传消息给发送方的时候, 标识须原样返回 (不得更改)
            /// </summary>
            public string Key { get; set; }

            /// <summary>
            /// PPT消息的类型
            /// </summary>
            public PPTToMateAddinMsgTypes PPTMsgType { get; set; }

            /// <summary>
            /// PPT消息文本
            /// </summary>
            public string Message { get; set; } = string.Empty;

            /// <summary>
            /// 当前PresentationFullName
            /// </summary>
            public string PPTFullName { get; set; }

            /// <summary>
            /// 组件发送时间
            /// </summary>
            public string SendTime { get; set; }
        }

        /// <summary>
        /// 教学黑板向PPT发送的信息
        /// </summary>
        public class MateAddinToPPTMsgModel : DataModel
        {
            /// <summary>
            /// 消息对象的唯一标识
            /// </summary>
            public string Key { get; set; }

            /// <summary>
            /// 教学黑板消息的类型
            /// </summary>
            public MateAddinToPPTMsgTypes MateAddinMsgType { get; set; }

            /// <summary>
            /// 消息文本
            /// </summary>
            public string Message { get; set; } = string.Empty;

            /// <summary>
            /// 当前PresentationFullName
            /// </summary>
            public string PPTFullName { get; set; }

            /// <summary>
            /// 组件发送时间
            /// </summary>
            public string SendTime { get; set; }
        }

        #endregion 前置模型

        #region PPT到主进程关系模型

        #region 模型类
        /// <summary>
        /// IsMicrosoftOpenPPT is a public field rather than a property, but Json.NET serializes
        /// public fields too, so it is sent. While unset it is written as null rather than false,
        /// so a receiver can tell an unset value from false. Both string properties default to
        /// empty, so they go out as "" rather than null.
        /// </summary>
        public class PPTToMateAddInStartUpModel : DataModel
        {
            /// <summary>
            /// PowerPoint 可执行文件目录路径
            /// </summary>
            public string OpenPPTExeDirectoryPath { get; set; } = string.Empty;

            /// <summary>
            /// 发送消息来源
            /// </summary>
            public string SendMsgSource { get; set; } = string.Empty;

            /// <summary>
            /// 是微软 PowerPoint 真实进程
            /// </summary>
            public bool? IsMicrosoftOpenPPT = null;
        }

        /// <summary>
        /// Carries only the nullable field, so an unset instance serializes to
        /// {"IsMicrosoftOpenPPT":null}, not to an empty object.
        /// </summary>
        public class PPTToMateAddInShutdownModel : DataModel
        {

            /// <summary>
            /// 是微软 PowerPoint 真实进程
            /// </summary>
            public bool? IsMicrosoftOpenPPT = null;
        }

        /// <summary>
        /// Version has no default and is written as null when unset, unlike
        /// OpenPPTExeDirectoryPath, which defaults to "". WindowRole has no string converter, so a
        /// set role is written as its numeric WindowsBuiltInRole value. Null means it was not
        /// filled in.
        /// </summary>
        public class PPTToMateAfterPresentationOpenModel : DataModel
        {
            /// <summary>
            /// PowerPoint窗口句柄
            /// </summary>
            public IntPtr PresentationHandle { get; set; } = IntPtr.Zero;

            /// <summary>
            /// PowerPoint 可执行文件目录路径
            /// </summary>
            public string OpenPPTExeDirectoryPath { get; set; } = string.Empty;

            /// <summary>
            /// PowerPoint 可执行文件版本
            /// </summary>
            public string Version { get; set; }

            /// <summary>
            /// 是微软 PowerPoint 真实进程
            /// </summary>
            public bool? IsMicrosoftOpenPPT = null;

            /// <summary>
            /// 用户是否是管理员运行
            /// </summary>
            public WindowsBuiltInRole? WindowRole = null;
        }

        /// <summary>
        /// OldPresentationMD5 is a field defaulting to "", so a receiver comparing hashes sees an
        /// empty string rather than null when the old hash was not filled in. IsMicrosoftOpenPPT
        /// and WindowRole stay null until set, as in the open model.
        /// </summary>
        public class PPTToMatePresentationSaveModel : DataModel
        {
            /// <summary>
            /// PowerPoint窗口句柄
            /// </summary>
            public IntPtr PresentationHandle { get; set; } = IntPtr.Zero;

            /// <summary>
            /// PowerPoint 可执行文件目录路径
            /// </summary>
            public string OpenPPTExeDirectoryPath { get; set; } = string.Empty;
            
            /// <summary>
            /// 保存修改前的旧文档MD5
            /// </summary>
            public string OldPresentationMD5 = string.Empty;

            /// <summary>
            /// 是微软 PowerPoint 真实进程
            /// </summary>
            public bool? IsMicrosoftOpenPPT = null;

            /// <summary>
            /// 用户是否是管理员运行
            /// </summary>
            public WindowsBuiltInRole? WindowRole = null;
        }

        /// <summary>
        /// SlidePageCount and CurrentPlayIndex default to 0 when not filled in, which a receiver
        /// cannot tell apart from a real 0. Both handles default to IntPtr.Zero, the null window
        /// handle.
        /// </summary>
        public class PPTToMateSlideShowBeginModel : DataModel
        {
            /// <summary>
            /// 幻灯窗口句柄
            /// </summary>
            public IntPtr SlideIntPtr { get; set; } = IntPtr.Zero;

            /// <summary>
            /// slide form句柄
            /// </summary>
            public IntPtr SlideFormIntPtr { get; set; } = IntPtr.Zero;

            /// <summary>
            /// 幻灯片总数
            /// </summary>
            public int SlidePageCount { get; set; }

            /// <summary>
            /// 幻灯片进度
            /// </summary>
            public int CurrentPlayIndex { get; set; }
        }

        /// <summary>
        /// PPT通知教学黑板, 通知黑板进度变化
        /// </summary>
        public class PPTToMateSlideShowNextModel : DataModel
        {
            /// <summary>
            /// 是否点击进度跳转, 跳转不进行动画操作
            /// </summary>
            public bool AdvanceOnClick { get; set; }

            /// <summary>
            /// 幻灯片进度
            /// </summary>
            public int CurrentPlayIndex { get; set; }
        }

        #endregion 模型类


        #endregion PPT到主进程关系模型

        #region 主进程到PPT关系模型

        /// <summary>
        /// 教学黑板通知PPT放映开始
        /// </summary>
        public class MateSlideShowBeginModel : DataModel
        {
            /// <summary>
            /// 白板窗口句柄
            /// </summary>
            public IntPtr WhiteBoardWindowHandle { get; set; }
        }

        /// <summary>
        /// 教学黑板通知PPT插入课堂工具
        /// </summary>
        public class MateInsertClassToolModel : DataModel
        {
            /// <summary>
            /// 课堂工具key
            /// </summary>
            public string ClassToolKey { get; set; }

            /// <summary>
            /// 课堂工具展示类型
            /// </summary>
            public ShowClassToolTypes ShowClassToolType { get; set; }

            /// <summary>
            /// 当前PPT句柄
            /// </summary>
            public IntPtr PresentationHandle { get; set; }

            /// <summary>
            /// 课堂工具数据
            /// </summary>
            public string Data { get; set; }

            /// <summary>
            /// 插入的图片路径
            /// </summary>
            public string ImagePath { get; set; }

            /// <summary>
            /// 图片宽度和高度的比例
            /// </summary>
            public float Ratio { get; set; }

            /// <summary>
            /// 图片插入指定高度
            /// </summary>
            public float BaseHeight { get; set; }
        }

        /// <summary>
        /// 教学黑板通知PPT撤销课堂工具
        /// </summary>
        public class MateCancelInsertClassToolModel : DataModel
        {
            /// <summary>
            /// 课堂工具key
            /// </summary>
            public string ClassToolKey { get; set; }

            /// <summary>
            /// 当前PPT句柄
            /// </summary>
            public IntPtr PresentationHandle { get; set; }
        }

        /// <summary>
        /// UAC 设置主窗口
        /// </summary>
        public class UACSetOwnerModel : DataModel
        {
            /// <summary>
            /// 设置主窗口的类型
            /// </summary>
            public UACSetOwnerTypes UACSetOwnerType;

            /// <summary>
            /// 教学黑板窗口句柄
            /// </summary>
            public IntPtr MateWindowHandle = IntPtr.Zero;
        }

        #endregion 主进程到PPT关系模型

        #region PPT加载幻灯片缩略图关系
        /// <summary>
        /// PPT 教师塞缩略图给PPTMateAddin
        /// </summary>
        public class SetPPTThumbsToMateModel : DataModel
        {
            /// <summary>
            /// 图片文件存储位置
            /// </summary>
            public string Path { get; set; }

            /// <summary>
            /// 图片下标
            /// </summary>
            public int Index { get; set; }
        }
        #endregion

        #region 显示隐藏白板窗口
        /// <summary>
        /// PPT 展示或者隐藏白板窗口
        /// </summary>
        public class ShowOrHideWhiteBoardModel : DataModel
        {
            /// <summary>
            /// 展示 or  关闭
            /// </summary>
            public bool IsShow { get; set; }
        }
        #endregion

        #region 课堂工具展示
        /// <summary>
        /// 课堂工具展示
        /// </summary>
        public class ShowClassToolWindowModel : DataModel
        {
            /// <summary>
            /// 课堂工具key
            /// </summary>
            public string ClassToolKey { get; set; }

            /// <summary>
            /// 课堂工具展示类型
            /// </summary>
            public ShowClassToolTypes ShowClassToolType { get; set; }

            /// <summary>
            /// 当前PPT句柄
            /// </summary>
            public IntPtr PresentationHandle { get; set; }

            /// <summary>
            /// 课堂工具数据 (可能是文件名之类的)
            /// </summary>
            public string Data { get; set; }

            /// <summary>
            /// 课堂工具加载的图片宽度和高度的比例
            /// </summary>
            public float Ratio { get; set; }

            /// <summary>
            /// 课堂工具图片插入指定高度，一般插入当前页的标题的高度
            /// </summary>
            public float BaseHeight { get; set; }
        }

  

        /// <summary>
        /// 展示课堂工具类型
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ShowClassToolTypes
        {
            /// <summary>
            /// 汉字字典
            /// </summary>
            Hanzi = 0,

            /// <summary>
            /// 牛津英语双解词典
            /// </summary>
            ECDict = 1,

            /// <summary>
            /// 英文字典
            /// </summary>
            Letter = 2,

            /// <summary>
            /// 立方体
            /// </summary>
            Cube = 3,

            /// <summary>
            /// 圆锥
            /// </summary>
            Cone = 4,

            /// <summary>
            /// 圆柱
            /// </summary>
            Cylinder = 5,

            /// <summary>
            /// 诗词
            /// </summary>
            Poetry = 6,

            /// <summary>
            /// 物理平抛运动
            /// </summary>
            PhysicsFlatThrow = 7,

            /// <summary>
            /// 物理线性运动
            /// </summary>
            PhysicsLine = 8,

            /// <summary>
            /// 公式计算器
            /// </summary>
            Math = 9,

            /// <summary>
            /// 化学
            /// </summary>
            Chemist = 10,

            /// <summary>
            /// 物理运动(选择线性运动或平抛运动)
            /// </summary>
            Physics = 11,

            /// <summary>
            /// 立体几何(选择立方体、圆锥或圆柱)
            /// </summary>
            Geometry = 12,

            /// <summary>
            /// 网页工具(需在线下载)
            /// </summary>
            WEBPAGE = 13,

            /// <summary>
            /// PPT插件的叫法：汉字(同 Hanzi)
            /// </summary>
            ChnTool = Hanzi,

            /// <summary>
            /// PPT插件的叫法：汉字卡片(同 Hanzi)
            /// </summary>
            Character = Hanzi,

            /// <summary>
            /// PPT插件的叫法：英语词典(同 ECDict)
            /// </summary>
            Words = ECDict,

            /// <summary>
            /// PPT插件的叫法：英语单词卡片(同 ECDict)
            /// </summary>
            English = ECDict,

            /// <summary>
            /// PPT插件的叫法：四线三格(同 Letter)
            /// </summary>
            Words4Line = Letter,
        }

        #endregion

        #region 形状位置信息
        /// <summary>
        /// PPT 专用
        /// </summary>
        public class PPTShapeInfo : DataModel
        {
            /// <summary>
            /// 形状所在幻灯片的下标
            /// </summary>
            public int SlideIndex { get; set; }

            /// <summary>
            /// 名称
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 数据
            /// </summary>
            public string Data { get; set; }

            /// <summary>
            /// PPT的JS, 位置信息
            /// </summary>
            public double Top { get; set; }

            /// <summary>
            /// PPT的JS, 位置信息
            /// </summary>
            public double Left { get; set; }

            /// <summary>
            /// PPT的JS, 宽度信息
            /// </summary>
            public double Width { get; set; }

            /// <summary>
            /// PPT的JS, 高度信息
            /// </summary>
            public double Height { get; set; }
        }


        /// <summary>
        /// PowerPoint's own geometry for a shape, unlike PPTShapeInfo, whose coordinates come from
        /// the JS side. Top, Left, Width and Height take the Shape values in points. Type defaults
        /// to 0, which no PPTNativeShapeType member names, so an unset Type is written as the
        /// number 0 instead of a name.
        /// </summary>
        public class PPTNativeShapeInfo : DataModel
        {
            /// <summary>
            /// 形状所在幻灯片的下标
            /// </summary>
            public int SlideIndex { get; set; }

            /// <summary>
            /// 元素类型
            /// </summary>
            public PPTNativeShapeType Type { get; set; }

            /// <summary>
            /// 名称
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 数据
            /// </summary>
            public string Data { get; set; }

            /// <summary>
            /// PowerPoint的Shape的top属性
            /// </summary>
            public double Top { get; set; }

            /// <summary>
            /// PowerPoint的Shape的Left属性
            /// </summary>
            public double Left { get; set; }

            /// <summary>
            /// PowerPoint的Shape的Width属性
            /// </summary>
            public double Width { get; set; }

            /// <summary>
            /// PowerPoint的Shape的Height属性
            /// </summary>
            public double Height { get; set; }
        }

        /// <summary>
        /// The numbers match Office's MsoShapeType, so a PowerPoint shape type can be cast straight
        /// to this enum; keep every value unchanged. StringEnumConverter writes listed members by
        /// name and any other value as a bare number. A name this enum lacks cannot be read back.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum PPTNativeShapeType
        {
            /// <summary>
            /// The only negative value; it stands for a mix of types rather than one shape type.
            /// </summary>
            ShapeTypeMixed = -2,
            AutoShape = 1,
            Callout = 2,
            Chart = 3,
            Comment = 4,
            Freeform = 5,
            Group = 6,
            EmbeddedOLEObject = 7,
            FormControl = 8,
            Line = 9,
            LinkedOLEObject = 10,
            LinkedPicture = 11,
            OLEControlObject = 12,
            Picture = 13,
            Placeholder = 14,
            TextEffect = 15,
            Media = 16,
            TextBox = 17,
            ScriptAnchor = 18,
            Table = 19,
            Canvas = 20,
            Diagram = 21,
            Ink = 22,
            InkComment = 23,
            SmartArt = 24,
            Slicer = 25,
            /// <summary>
            /// Highest value listed; a larger type number is serialized as a number, not a name.
            /// </summary>
            WebVideo = 26
        }

        #endregion
    }
}
