/*
 * Contract for a connection: close it, or send a TcpHead frame and await a string reply.
 */
namespace QUARARIX.Communication
{
    using System.Threading.Tasks;

    public interface ICommunication
    {
        /// <summary>
        /// 关闭连接
        /// </summary>
        void Close();

        /// <summary>
        /// 发送请求，并根据serviceIndex=0，指定的情况下，判断返回的请求数据
        /// </summary>
        Task<string> Send(TcpHead tcpHead);
    }
}
