namespace QUARARIX.Communication.Models
{
    /// <summary>
    /// 注册帧，由路由服务器向容器服务端发送，主要是判定设备是否注册，且是否有权限，如果收到ACK则注册成功
    /// </summary>
    public class RegisterTypeData
    {
        /// <summary>
        /// 每个厂家分配的userKey，由厂家主服务提供
        /// 采用AES-128,CBC模式加密
        /// </summary>
        public byte[] Datas { set; get; } = new byte[16];
    }
}
