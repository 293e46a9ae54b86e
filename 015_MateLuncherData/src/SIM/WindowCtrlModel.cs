/*
 * Window show/hide command. The empty constructor lets serializers create it with action 0, and
 * the other constructor sets action directly, for example new WindowCtrlModel(2).
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.SIM
{
    /// <summary>
    /// 窗口控制Mode，用于隐藏窗口，或者显示窗口
    /// </summary>
    public class WindowCtrlModel
    {
        /// <summary>
        /// 1:设置恢复状态  2:设置隐藏
        /// </summary>
        public int action { get; set; }
        public WindowCtrlModel() { }
        public WindowCtrlModel(int action_) { action = action_; }
    }
}
