namespace Com.Zenvelin.SQLite.Model
{
    /// <summary>
    /// 诗词名句
    /// </summary>
    public class PoetryInfo : ModelBase
    {
        /// <summary>
        /// 诗词标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 作者
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// 朝代
        /// </summary>
        public string Dynasty { get; set; }

        /// <summary>
        /// 作品序言
        /// </summary>
        public string Foreword { get; set; }

        /// <summary>
        /// 章节内容列表
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 分类 ：诗 ， 词， 中外名句， 中文名句， 外文名句
        /// </summary>
        public string Kind { get; set; }

        /// <summary>
        /// 介绍
        /// </summary>
        public string Introduce { get; set; }

        /// <summary>
        /// 注解
        /// </summary>
        public string Annotation { get; set; }

        /// <summary>
        /// 译文
        /// </summary>
        public string Translation { get; set; }

        /// <summary>
        /// 赏析
        /// </summary>
        public string Appreciation { get; set; }

        /// <summary>
        /// 写作背景
        /// </summary>
        public string Layout { get; set; }

        /// <summary>
        /// 百科名片
        /// </summary>
        public string Wiki { get; set; }

        /// <summary>
        /// 音频资源
        /// </summary>
        public string FileKey { get; set; }

        /// <summary>
        /// Every field here is text, including numeric codes such as IsWavCorrect, Grade and
        /// Textbook. Compare them as strings, for example Textbook "13" for junior school.
        /// </summary>
        public string Theme { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// 是否在播放中测试出语音是正确的 1正确 0正常
        /// </summary>
        public string IsWavCorrect { get; set; }

        /// <summary>
        /// 年级
        /// </summary>
        public string Grade { get; set; }

        /// <summary>
        /// 教材 1:一年级上册 2:一年级下册 3:二年级上册 4:二年级下册 5:三年级上册 6:三年级下册 
        /// 7: 四年级上册 8:四年级下册 9:五年级上册 10:五年级下册 11:六年级上册 12:六年级下册 13:初中
        /// </summary>
        public string Textbook { get; set; }

        /// <summary>
        /// 背景音乐
        /// </summary>
        public string BackgroundMusic { get; set; }

        /// <summary>
        /// 标签,用于搜索，以及生僻字押韵
        /// </summary>
        public string Tag { get; set; }
    }
}
