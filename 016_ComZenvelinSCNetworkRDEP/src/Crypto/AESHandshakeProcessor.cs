/*
 * Runs a password-based handshake over a Communicator and, once both sides agree, installs AES
 * transforms on it. The initiator sends its version. The receiver checks it and answers with 8
 * fresh random bytes. The initiator sends back the MD5 of its password plus those bytes as an
 * AuthorityRequest, and the receiver recomputes it, compares and answers with an
 * AuthorityResponse; on a match both sides call InitCryptor. Handle routes packets by role, and
 * randomData must carry the challenge between the two receiver steps, so the version request has
 * to arrive before the authority request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
using Com.Zenvelin.SC.Network.RDEP.Handshake;

namespace Com.Zenvelin.SC.Network.RDEP.Crypto
{
    //响应器——与value交互
    //请求器——与deckard交互
    //处理过程(*:java/**:.net)
    //value.HandshakeRequest/deckard.HandshakeResponse
    //deckard.AuthorityRequest/*value.AuthorityResponse
    //*value.HandshakeRequest/deckard.HandshakeResponse
    //*deckard.AuthorityRequest/value.AuthorityResponse

    /// <summary>
    /// AES加密握手处理器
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
    /// 安全验证请求报文：
    /// <example>
    /// MessageHeader:MessageType=Handshake,HandshakeType=AuthorityRequest
    /// PacketBody:SubData(Unkonw)
    /// </example>
    /// 安全验证响应报文：
    /// <example>
    /// MessageHeader:MessageType=Handshake,HandshakeType=AuthorityResponse
    /// PacketBody:SubType=1(Success) + SubData
    /// </example>
    /// 安全验证失败响应报文：
    /// <example>
    /// MessageHeader:MessageType=Handshake,HandshakeType=AuthorityResponse
    /// PacketBody:SubType=2(Failure) + SubData(ErrorMessage)
    /// </example>    
    /// </summary>
    public class AESHandshakeProcessor:DefaultHandshakeProcessor
    {
        /// <summary>
        /// Shared secret. It may be null, in which case CreateAuthData replaces it with the first
        /// suffix it is given, and InitCryptor later hashes whatever value it holds into the AES
        /// key.
        /// </summary>
        byte[] password;
        /// <summary>
        /// Receiver-side challenge: filled by ProcessHandshakeRequest and read again by
        /// ProcessAuthRequest to recompute the expected digest, so it has to outlive a single
        /// packet.
        /// </summary>
        private readonly byte[] randomData = new byte[8];

        /// <summary>
        /// This array differs from the base class's version array, so in the byte-for-byte version
        /// comparison a receiver of one kind rejects a request from the other kind.
        /// </summary>
        private readonly byte[] handshakeVersion = new byte[] { 0x01, 0x00, 0x01, 0x00 };

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="comm">指定的连接</param>
        /// <param name="role">指定的角色</param>
        /// <param name="password">连接的安全密码</param>
        public AESHandshakeProcessor(Communicator comm, HandshakeRole role, byte[] password) : base(comm, role) 
        {
            // The base constructor has already run, and for an initiator it has already sent the
            // request through the SendHandshakeRequest override before this assignment, so that
            // override must not depend on the password.
            this.password = password ;
        }

        //public
        /// <summary>
        /// 握手版本
        /// </summary>
        public override byte[] HandshakeVersion
        {
            get { return handshakeVersion; }
        }

        /// <summary>
        /// 依照情况来处理相关报文
        /// </summary>
        /// <param name="packet">报文</param>
        public override void Handle(IPacket packet)
        {
            // Packets that are not handshake packets, or whose type does not fit the current role,
            // fall through with no effect.
            HandshakePacket handshakePacket = packet as HandshakePacket;
            if (handshakePacket != null)
            {
                // An initiator reacts only to the two response types, and a receiver only to the
                // two request types.
                if (role == HandshakeRole.Initiator)
                {
                    switch (handshakePacket.HandshakeType)
                    {
                        case HandshakeType.HandshakeResponse:
                            ProcessHandshakeResponse(handshakePacket);
                            break;
                        case HandshakeType.AuthorityResponse:
                            ProcessAuthResponse(handshakePacket);
                            break;
                    }
                }
                else if (role == HandshakeRole.Receiver)
                {
                    switch (handshakePacket.HandshakeType)
                    {
                        case HandshakeType.HandshakeRequest:
                            ProcessHandshakeRequest(handshakePacket);
                            break;
                        case HandshakeType.AuthorityRequest:
                            ProcessAuthRequest(handshakePacket);
                            break;
                    }//end of switch HandshakeType
                }
            }
        }

        //protected/virtual
        /// <summary>
        /// 发送握手请求
        /// </summary>
        protected override void SendHandshakeRequest()
        {
            HandshakePacket handshakePacket = new HandshakePacket(HandshakeType.HandshakeRequest);
            // The request body is the version array alone, which the peer's
            // ProcessHandshakeRequest compares byte for byte.
            handshakePacket.Body.Data = HandshakeVersion;

            comm.Send(handshakePacket);
        }


        //private
        private byte[] CreateAuthData(byte[] suffixData,int offset,int count)
        {
            // With no password configured, the suffix itself becomes the stored password. On the
            // initiator that is the received random bytes and on the receiver its own randomData,
            // so both sides later derive the AES key from the same bytes.
            if (password == null)
            {
                this.password = suffixData;
            }
            // Both callers pass offset 0 and the whole suffix as count, so the buffer is exactly
            // the password followed by the suffix; for example a 6-byte password and 8 random
            // bytes give 14 bytes.
            byte[] mergedData = new byte[password.Length + suffixData.Length];
            
            Array.Copy(password, mergedData, password.Length);
            Array.Copy(suffixData, offset, mergedData, password.Length, count);
            // MD5 always yields 16 bytes, which is the body length ProcessAuthRequest expects from
            // the initiator.
            return MD5.Create().ComputeHash(mergedData);
        }

        private void InitCryptor()
        {
            //Create Security Manager for Authority Login
            Rijndael rijndael = Rijndael.Create();
            // MD5 of the password gives a 16-byte key, so the cipher runs as 128-bit AES. Both
            // sides end up with the same key only when they hold the same password bytes.
            rijndael.Key = MD5.Create().ComputeHash(password);
            rijndael.IV = new byte[16];
            rijndael.Mode = CipherMode.CBC;
            rijndael.Padding = PaddingMode.ISO10126;

            // From here on the Communicator holds the transforms, and completed makes the
            // Completed property report the handshake as done.
            comm.Encryptor = rijndael.CreateEncryptor();
            comm.Decryptor = rijndael.CreateDecryptor();
            completed = true;
        }

        /// <summary>
        /// 处理AuthRequest报文
        /// </summary>
        private void ProcessAuthRequest(HandshakePacket handshakePacket)
        {
            byte[] verifyData;
            bool authority = false;
            Exception authorityFailure = null;
            //Deckard:随机数加密
            verifyData = CreateAuthData(randomData, 0, randomData.Length);
            // A missing body or a length other than the 16-byte digest leaves authority false
            // without recording authorityFailure.
            if (handshakePacket.Body.Data != null
                && handshakePacket.Body.Data.Length == verifyData.Length)
            {
                authority = true;
                //对比两段加密数据进行验证
                for (int index = 0; index < verifyData.Length; index++)
                {
                    // Every byte is checked without stopping early; any mismatch clears authority
                    // and records the failure.
                    if (verifyData[index] != handshakePacket.Body.Data[index])
                    {
                        authority = false;
                        authorityFailure = new RdepException("Authorize request data failure");
                    }
                }
            }
            // The response goes out before any exception so the initiator learns the outcome; in
            // the length case its message is null.
            comm.Send(this.CreateHandshakeResponse(HandshakeType.AuthorityResponse, authority, authorityFailure==null ? null : authorityFailure.Message));

            if (!authority)
            {
                // Covers the length-mismatch path, where no specific failure was recorded.
                if (authorityFailure == null)
                    authorityFailure = new Exception("UnKnowException");
                throw authorityFailure;
            }

            //以下的操作都是在验证通过后才可执行的

            //Create Security Manager for Authority Login
            InitCryptor();
        }

        private void ProcessAuthResponse(HandshakePacket packet)
        {
            // A missing or empty body counts as failure and reaches the generic exception at the
            // end.
            if (packet.Body.Data != null
                && packet.Body.Data.Length >= 1)
            {
                // The key of the parsed pair is the subcommand type and the value is its payload;
                // on failure the payload carries the peer's error text.
                KeyValuePair<byte, byte[]> response = TLVConvertor.ParseShortMessage(packet.Body.Data);
                if (HandshakeSubcommandType.Success == (HandshakeSubcommandType)response.Key)
                {
                    // Only a success reply turns on encryption on the initiator side, which also
                    // marks the handshake complete.
                    this.InitCryptor();
                    return;
                }
                else
                {
                    if (response.Value != null && response.Value.Length > 0)
                    {
                        // The peer's error text is decoded with Settings.DefaultEncoding and
                        // placed in the exception message.
                        throw new RdepException("Handshake authority failure: " + Settings.DefaultEncoding.GetString(response.Value));
                    }
                }
            }
            throw new RdepException("Handshake authority failure");
        }

        private void ProcessHandshakeRequest(HandshakePacket packet)
        {
            // SequenceEqual requires the same length and the same bytes in order, so even one
            // extra trailing byte fails.
            if (packet.Body != null
                && packet.Body.Data != null 
                && this.HandshakeVersion.SequenceEqual(packet.Body.Data))
            {
                // Fresh random bytes are drawn for every accepted request, overwriting any earlier
                // challenge.
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomData);
                }
                HandshakePacket handshakePacket = new HandshakePacket(HandshakeType.HandshakeResponse);
                // The success reply carries the challenge that the initiator must hash together
                // with its password.
                handshakePacket.Body.Data = TLVConvertor.ToShortBytes((byte)HandshakeSubcommandType.Success, randomData);
                comm.Send(handshakePacket);
            }
            else
            {
                // The failure reply is sent before throwing so the initiator receives the reason.
                comm.Send(this.CreateHandshakeResponse(false, "Unspected handshake protocol version"));
                throw new RdepException("Unspected handshake protocol version");
            }
        }

        private void ProcessHandshakeResponse(HandshakePacket handshakePacket)
        {
            if (handshakePacket.Body.Data != null
                && handshakePacket.Body.Data.Length >= 1)
            {
                //不支持明文处理
                KeyValuePair<byte, byte[]> response = TLVConvertor.ParseShortMessage(handshakePacket.Body.Data);
                if (HandshakeSubcommandType.Success == (HandshakeSubcommandType)response.Key)
                {
                    HandshakePacket authPacket = new HandshakePacket(HandshakeType.AuthorityRequest);
                    // Answers the challenge with the MD5 of the password plus the received random
                    // bytes. Encryption is switched on only later, in ProcessAuthResponse.
                    authPacket.Body.Data = this.CreateAuthData(response.Value, 0, response.Value.Length);
                    comm.Send(authPacket);
                    return;
                }
                else
                {
                    //指示了连接失败的原因
                    if (response.Value != null && response.Value.Length > 0)
                    {
                        throw new RdepException("Handshake failure: " + Settings.DefaultEncoding.GetString(response.Value));
                    }
                }
            }
            // Reached for an empty body, or for a failure reply that carries no message.
            throw new RdepException("Handshake failure: remote host return failure");
        }
    }//end of AESHandshakeProcessor
}
