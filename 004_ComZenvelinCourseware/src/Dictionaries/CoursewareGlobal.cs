using Com.Zenvelin.Constant;
using Com.Zenvelin.Courseware.Interaction.DataModel;
using Com.Zenvelin.Courseware.ViewModels;
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.Courseware.Dictionaries
{
    /// <summary>
    /// 资源库全局数据：登录用户、令牌、网络状态、课件分类与当前课件列表、下载进度
    /// </summary>
    public class CoursewareGlobal : NotifyObject
    {
        private static CoursewareGlobal instance;

        public static CoursewareGlobal Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CoursewareGlobal();
                }
                return instance;
            }
        }

        private static CoursewareUserModel coursewareUserModel;

        /// <summary>
        /// 登录用户；没有时为 Id 为 -1 的空用户
        /// </summary>
        public static CoursewareUserModel CoursewareUserModel
        {
            get { return coursewareUserModel ?? CoursewareUserModel.Empty; }
            set { coursewareUserModel = value; }
        }

        /// <summary>
        /// 订阅网络状态变化
        /// </summary>
        public CoursewareGlobal()
        {
            EventCore.EventBus.GetInstance().Register<Com.Zenvelin.Event.NetChangedEventData>(NetChangedHandle);
        }

        /// <summary>
        /// 是否大屏
        /// </summary>
        public bool IsScreen
        {
            get { return GlobalConfig.IsScreen == true; }
        }

        public string Token { get; set; }

        private bool isNetError;

        /// <summary>
        /// 网络是否出问题
        /// </summary>
        public bool IsNetError
        {
            get { return isNetError; }
            set { Update(ref isNetError, value); }
        }

        private bool isEmpty;

        /// <summary>
        /// 当前章节没有课件
        /// </summary>
        public bool IsEmpty
        {
            get { return isEmpty; }
            set { Update(ref isEmpty, value); }
        }

        private List<CategoriesMsg> categoriesMsg;

        /// <summary>
        /// 课件分类
        /// </summary>
        public List<CategoriesMsg> CategoriesMsg
        {
            get { return categoriesMsg ?? (categoriesMsg = new List<CategoriesMsg>()); }
            set { categoriesMsg = value; }
        }

        private CoursewareCollection coursewareModels;

        /// <summary>
        /// 当前章节的课件；置空后再读到的是新的空列表
        /// </summary>
        public CoursewareCollection CoursewareModels
        {
            get { return coursewareModels ?? (coursewareModels = new CoursewareCollection()); }
            set
            {
                coursewareModels = value;
                RaisePropertyChanged("CoursewareModels");
            }
        }

        /// <summary>
        /// 当前选中的课件分类名称
        /// </summary>
        public string CurType { get; set; }

        /// <summary>
        /// 本次打开要下载的分片总数
        /// </summary>
        public long TotalPartCount { get; set; }

        /// <summary>
        /// 本次打开已下载的分片数
        /// </summary>
        public long TotalSuccessPartCount { get; set; }

        private int successPartCount;

        /// <summary>
        /// 下载进度百分比
        /// </summary>
        public int SuccessPartCount
        {
            get { return successPartCount; }
            set { Update(ref successPartCount, value); }
        }

        /// <summary>
        /// 只显示该分类的课件；分类为空时全部显示
        /// </summary>
        public void ShowFile(string type)
        {
            foreach (CoursewareModel model in CoursewareModels)
            {
                model.IsVisibility = string.IsNullOrEmpty(type) || model.StrType == type;
            }
        }

        private void NetChangedHandle(object sender, EventCore.IEventData eventData)
        {
            if (eventData is Com.Zenvelin.Event.NetChangedEventData netChanged)
            {
                IsNetError = netChanged.IsError;
            }
        }
    }
}
