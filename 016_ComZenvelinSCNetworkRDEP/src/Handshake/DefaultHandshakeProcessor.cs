/*
 * Performs a plain version exchange between the two ends of a Communicator, with no encryption.
 * The constructor stores the connection and role and, for an initiator, immediately sends a
 * request whose body is HandshakeVersion. Handle routes a received request to the receiver path
 * and a received response to the initiator path. The receiver compares the version, answers
 * success or failure, and throws after sending on failure; the initiator sets completed on a
 * success reply and throws otherwise. Subclasses change the exchange by overriding
 * HandshakeVersion, SendHandshakeRequest, Handle and CreateHandshakeResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP.Handshake
{
    /// <summary>
    /// 缺省的握手处理器
    /// 请求报文：
    /// <example>
    /// MessageHeader:MessageType=Handshake,HandshakeType=HandshakeRequest
    /// PacketBody:HandshakeVersion + HandshakeData
    /// </example>
    /// 成功的响应报文：
    /// <example>
    /// MessageHeader:MessageType=Handshake,HandshakeType=HandshakeResponse
    /// PacketBody:SubType=1(Success) + SubData
    /// </example>
    /// 失败的响应报文：
    /// <example>
    /// MessageHeader:MessageType=Handshake,HandshakeType=HandshakeResponse
    /// PacketBody:SubType=2(Failure) + SubData(ErrorMessage)
    /// </example>
    /// </summary>
    public class DefaultHandshakeProcessor:IHandshakeProcessor
    {
 
        /// <summary>
        /// 所在的连接
        /// </summary>
        protected Communicator comm;
        /// <summary>
        /// 握手流程中的角色
        /// </summary>
        protected HandshakeRole role;
        /// <summary>
        /// 已经完成握手
        /// </summary>
        protected bool completed = false;


        /// <summary>
        /// Sent and expected by default; subclasses replace it through the virtual HandshakeVersion
        /// property.
        /// </summary>
        private readonly byte[] handshakeVersion = new byte[] { 0x01, 0x00, 0x00, 0x00 };


        /// <summary>
        /// 默认构造
        /// </summary>
        protected DefaultHandshakeProcessor() { }

        //public
        /// <summary>
        /// 指定角色构造
        /// </summary>
        /// <param name="comm">所在的连接</param>
        /// <param name="role">告知握手过程使用的角色<see cref="HandshakeRole.Initiator"/></param>
        public DefaultHandshakeProcessor(Communicator comm, HandshakeRole role):this()
        {
            this.comm = comm;
            this.role = role;

            // Calls the virtual SendHandshakeRequest from inside the constructor, so a subclass
            // override runs before the subclass constructor body has assigned its own fields.
            if (role == HandshakeRole.Initiator)
            {
                SendHandshakeRequest();
            }
        }

        /// <summary>
        /// 默认的握手版本
        /// </summary>
        public virtual byte[] HandshakeVersion
        {
            get { return handshakeVersion; }
        }

        /// <summary>
        /// 已经完成握手
        /// </summary>
        public bool Completed
        {
            get { return completed; }
        }

        /// <summary>
        /// 处理报文
        /// </summary>
        /// <param name="packet">已经完整解析的报文</param>
        public virtual void Handle(IPacket packet)
        {
            // Non-handshake packets are ignored, as are requests seen by an initiator and
            // responses seen by a receiver.
            HandshakePacket handshakePacket = packet as HandshakePacket;

            if (handshakePacket != null)
            {
                if (role == HandshakeRole.Initiator 
                    && handshakePacket.HandshakeType == HandshakeType.HandshakeResponse)
                {
                    ProcessHandshakeResponse(handshakePacket);
                }
                else if (role == HandshakeRole.Receiver 
                        && handshakePacket.HandshakeType == HandshakeType.HandshakeRequest)
                {
                    ProcessHandshakeRequest(handshakePacket);
                }
            }
        }


        //protected/virtual
        /// <summary>
        /// 创建响应报文
        /// </summary>
        /// <param name="success">成功或失败，当false时，message包含的就是错误的消息</param>
        /// <param name="message">调用端的提示消息</param>
        protected HandshakePacket CreateHandshakeResponse(bool success, string message)
        {
            // Shorthand that fixes the packet type to HandshakeResponse.
            return CreateHandshakeResponse(HandshakeType.HandshakeResponse, success, message);
        }
        /// <summary>
        /// 创建指定类型的响应报文
        /// </summary>
        /// <param name="handshkeType">响应类型，包括<see cref="HandshakeType.HandshakeResponse"/>和<see cref="HandshakeType.AuthorityResponse"/></param>
        /// <param name="success">成功或失败，当false时，message包含的就是错误的消息</param>
        /// <param name="message">调用端的提示消息</param>
        protected virtual HandshakePacket CreateHandshakeResponse(HandshakeType handshkeType, bool success, string message)
        {
            HandshakePacket handshakePacket = new HandshakePacket( handshkeType );

            // ProcessHandshakeResponse reads such a body back with TLVConvertor.ParseShortMessage
            // and compares the parsed key with the success subcommand.
            handshakePacket.Body.Data = TLVConvertor.ToShortBytes(success, message);
            return handshakePacket;
        }

        protected virtual void SendHandshakeRequest()
        {
            HandshakePacket handshakePacket = new HandshakePacket(HandshakeType.HandshakeRequest);
            handshakePacket.Body.Data = HandshakeVersion;

            comm.Send(handshakePacket);
        }

        //private
        private void ProcessHandshakeRequest(HandshakePacket packet)
        {
            HandshakePacket handshakePacket;
            RdepException responseFailure = null;

            // An empty body fails; otherwise the body must match HandshakeVersion exactly in
            // length and content.
            if (packet.Body.Data != null 
                && packet.Body.Data.Length>=1
                && HandshakeVersion.SequenceEqual(packet.Body.Data))
            {
                // The receiver counts the handshake as done as soon as it accepts the version,
                // without waiting for anything further.
                handshakePacket = CreateHandshakeResponse(true, null);
                completed = true;
            }
            else
            {
                // The failure text lists the expected version bytes as hyphen-separated hex pairs,
                // so the peer can see what was required.
                responseFailure = new RdepException("Handshake expect value:" + BitConverter.ToString(HandshakeVersion));
                handshakePacket = CreateHandshakeResponse(false, responseFailure.Message);
            }

            // Sent in both cases before any throw, so the initiator always gets an answer.
            comm.Send(handshakePacket);

            if (responseFailure != null)
            {
                throw responseFailure;
            }
        }
        private void ProcessHandshakeResponse(HandshakePacket packet)
        {
            // Default text, kept when the body is empty or when a failure reply carries no
            // message.
            string handshakeMessage="Handshake Failure";
            if (packet.Body.Data != null
                && packet.Body.Data.Length >= 1)
            {
                KeyValuePair<byte, byte[]> response = TLVConvertor.ParseShortMessage(packet.Body.Data);
                if (response.Key == (byte)HandshakeSubcommandType.Success)
                {
                    completed = true;
                    return;
                }
                else
                {
                    if (response.Value != null && response.Value.Length > 0)
                    {
                        // The peer's message, decoded with Settings.DefaultEncoding, replaces the
                        // default exception text.
                        handshakeMessage = Settings.DefaultEncoding.GetString(response.Value);
                    }
                }
            }

            throw new RdepException(handshakeMessage);
        }
    }//end of DefaultHandshakeProcessor
}
