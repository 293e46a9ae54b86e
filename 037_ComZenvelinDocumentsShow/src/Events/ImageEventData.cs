using Com.Zenvelin.DataModel;
using EventCore;

namespace Com.Zenvelin.DocumentsShow.Events
{
    /// <summary>
    /// 图片事件
    /// </summary>
    public class ImageEventData : EventData
    {
        /// <summary>
        /// 图片文件路径
        /// </summary>
        public string ImgPath { get; set; }

        /// <summary>
        /// Set to UserModel.Empty and never read inside this class.
        /// </summary>
        private  UserModel userinfo= UserModel.Empty;

        /// <summary>
        /// 构造方法
        /// </summary>
        public ImageEventData() { }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="imgPath"></param>
        public ImageEventData(string imgPath) {
            // Stores the path as given; nothing checks that the file exists.
            this.ImgPath = imgPath;
        }
        
    }
}
