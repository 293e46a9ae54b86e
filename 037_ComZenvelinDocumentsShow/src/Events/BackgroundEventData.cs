using Com.Zenvelin.DataModel;
using EventCore;

namespace Com.Zenvelin.DocumentsShow.Events
{
    /// <summary>
    /// 背景事件
    /// </summary>
    public class BackgroundEventData : EventData
    {
        /// <summary>
        /// 背景颜色
        /// </summary>
        public string BackColor { get; set; }

        /// <summary>
        /// Set to UserModel.Empty and never read inside this class.
        /// </summary>
        private  UserModel userinfo= UserModel.Empty;

        /// <summary>
        /// 构造方法
        /// </summary>
        public BackgroundEventData() { }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="backColor"></param>
        public BackgroundEventData(string backColor) {
            // The color string is stored unchanged, with no format check.
            this.BackColor = backColor;
        }
    }
}
