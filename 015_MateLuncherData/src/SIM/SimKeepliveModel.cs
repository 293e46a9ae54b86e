using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.SIM
{
    /// <summary>
    /// 窗口状态发生改变，发起keeplive包
    /// </summary>
   public class SimKeepliveModel:Common.KeepliveModel
    {
        //0	播放器窗口未启动；
        //1	播放器窗口未启动，但有Toast。常见问题：Iphone或Ipad连接到了非音视频服务。（碰到这种情况，直接提示手机未连接正确的音视频服务）
        //2	播放器窗口已启动，在恢复和隐藏状态；
        //3	播放器窗口已启动，只在隐藏状态。
        public int wnd_status { get; set; }
    }
}
