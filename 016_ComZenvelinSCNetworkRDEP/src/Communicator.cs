/*
 * Exchanges RDEP packets over a stream. Send writes a packet, first wrapping it so that up to
 * MaxEncryptoSize body bytes are encrypted when an Encryptor is set. Receive scans the stream byte
 * by byte for a parseable header, reads the body length, optionally decrypts the leading part with
 * Decryptor, and loads the body, sending large file bodies to a temp file. Sending and receiving
 * lock separate objects, so they run concurrently but each is serialized. Dispose raises Closed,
 * closes the stream only when owned, and makes later Send or Receive calls throw
 * ObjectDisposedException.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using Com.Zenvelin.SC.Network.RDEP.Crypto;
using Com.Zenvelin.SC.Network.RDEP.IO;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP
{
    public class Communicator : IDisposable
    {
        /// <summary>
        /// The owner flag decides whether Dispose closes the stream or leaves it to the caller.
        /// </summary>
        public Communicator(Stream stream, bool owner)
        {
            this.stream = stream;
            this.streamOwner = owner;
        }

        #region 属性和事件

        /// <summary>
        /// 数据包解密流
        /// </summary>
        public ICryptoTransform Decryptor { get; set; }

        /// <summary>
        /// 数据包加密流
        /// </summary>
        public ICryptoTransform Encryptor { get; set; }

        /// <summary>
        /// Send encrypts only when this is above zero, so zero or a negative value turns encryption
        /// off; it also caps how many body bytes are encrypted.
        /// </summary>
        private int maxEnryptoSize = 63;
        /// <summary>
        /// 加密数据最大大小（当为0时表示不加密）
        /// </summary>
        public int MaxEncryptoSize
        {
            get
            {
                return maxEnryptoSize;
            }
            set
            {
                maxEnryptoSize = value;
            }
        }

        /// <summary>
        /// 20971520 is 20 × 1024 × 1024 bytes; only file bodies strictly longer than this are
        /// stored in a temp file.
        /// </summary>
        private int minimizTempFileSize = 20971520;
        /// <summary>
        /// 保存在临时文件的最小文件大小
        /// </summary>
        public int MinimizTempFileSize
        {
            get { return minimizTempFileSize; }
            set
            {
                if (minimizTempFileSize < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                minimizTempFileSize = value;
            }
        }

        /// <summary>
        /// 请求一个临时文件
        /// </summary>
        public event PacketTempFileEventHandle RequestTempFile;

        /// <summary>
        /// 触发RequestTempFile事件
        /// </summary>
        protected virtual void OnRequestTempFile(PacketTempFileEventArgs e)
        {
            if (RequestTempFile != null)
            {
                RequestTempFile(this, e);
            }
        }

        /// <summary>
        /// 连接被关闭后发生
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// 触发Closed事件
        /// </summary>
        protected virtual void OnClosed(EventArgs e)
        {
            if (Closed != null)
            {
                Closed(this, e);
            }
        }

        #endregion

        #region 方法

        public void Close()
        {
            Dispose(true);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // Setting the flag before raising Closed means a repeated Close or Dispose, including
            // one made from a Closed handler, returns early, so Closed fires at most once.
            disposed = true;

            OnClosed(EventArgs.Empty);

            // A borrowed stream stays open for its owner, but the reference is dropped either way.
            if (streamOwner)
            {
                stream.Close();
                stream.Dispose();
                streamOwner = false;
            }

            stream = null;
        }

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region 私有字段

        /// <summary>
        /// Empty arrays serve only as lock objects; keeping two lets one thread send while another
        /// receives.
        /// </summary>
        private readonly byte[] sendLocker = new byte[0];
        private readonly byte[] receiveLocker = new byte[0];
        private bool disposed = false;
        private Stream stream;
        private bool streamOwner;

        #endregion

        #region 接收数据

        /// <summary>
        /// 接收数据包
        /// </summary>
        public IPacket Receive()
        {
            lock (receiveLocker)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                NetworkBinaryReader reader = null;
                IPacket packet;
                byte[] flagByte;

                try
                {
                    reader = new NetworkBinaryReader(stream, Settings.DefaultEncoding, true);
                    // The first header-sized window is read before any parse attempt.
                    flagByte = reader.ReadBytes(PacketHeader.ByteCount);
                    // The loop also stops when another thread disposes the communicator, which
                    // makes Receive return null.
                    while (!disposed)
                    {
                        // TryParse returns null when the window does not form a valid header,
                        // which moves the loop to the resync step below.
                        packet = RdepPacketParser.TryParse(flagByte);
                        if (packet != null)
                        {
                            // The header is followed by a 32-bit body length; a negative value
                            // means the stream is corrupt.
                            int lastBodyLength = reader.ReadInt32();
                            if (lastBodyLength < 0)
                            {
                                throw new RdepException("数据包体长度无效");
                            }
                            FileBody fbody = packet.Body as FileBody;
                            // Only file bodies over the threshold get a temp file. A path from a
                            // RequestTempFile handler wins, and Path.GetTempFileName is the
                            // fallback.
                            if (fbody != null && lastBodyLength > minimizTempFileSize)
                            {//当是文件包的时候申请一个临时文件
                                var args = new PacketTempFileEventArgs(lastBodyLength);
                                OnRequestTempFile(args);
                                if (args.FilePath != null)
                                {
                                    fbody.TempFilePath = args.FilePath;
                                }
                                else
                                {
                                    fbody.TempFilePath = Path.GetTempFileName();
                                }
                            }

                            // The encrypted prefix occupies EncryptByteCount × CryptoLengthScale
                            // bytes. ChangedSize corrects the sent length for the size difference
                            // between that ciphertext and its plaintext, and a negative result is
                            // rejected.
                            if (Decryptor != null && packet.Header.EncryptByteCount > 0)
                            {
                                ReadDecryptStream readStream = ReadDecryptStream
                                    .Create(stream, packet.Header.EncryptByteCount * PacketHeader.CryptoLengthScale, Decryptor);
                                int bodyLength = lastBodyLength + readStream.ChangedSize;
                                if (bodyLength < 0)
                                {
                                    throw new RdepException("数据包体长度无效");
                                }
                                packet.Body.LoadFrom(readStream, bodyLength);
                            }
                            else
                            {
                                // Without a Decryptor or an encrypted prefix, the body is read
                                // straight from the stream at the sent length.
                                packet.Body.LoadFrom(stream, lastBodyLength);
                            }

                            return packet;
                        }
                        // 有数据包头部不正确情况下，重试的保护方式
                        Array.Copy(flagByte, 1, flagByte, 0, flagByte.Length - 1);
                        // The window shifts left by one byte and the next stream byte fills its
                        // end, so a header that is k bytes off is found after k retries.
                        flagByte[flagByte.Length - 1] = reader.ReadByte();
                    }
                }
                finally
                {
                    // The reader is closed on every exit, including parse and length exceptions.
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                }

                return null;
            }
        }

        #endregion

        #region 发送数据

        /// <summary>
        /// 发送数据包
        /// </summary>
        public void Send(IPacket packet)
        {
            if (packet == null)
            {
                throw new ArgumentNullException();
            }

            lock (sendLocker)
            {
                if (disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                // A packet is skipped if it already has a nonzero EncryptByteCount, forbids
                // encryption, or has an empty body. The encrypted length is the smaller of the cap
                // and the body size: a 10-byte body with the default 63 encrypts 10 bytes, and a
                // 1000-byte body encrypts 63.
                if (Encryptor != null
                    && maxEnryptoSize > 0
                    && packet.AllowEncrypt
                    && packet.Body.ByteCount > 0
                    && packet.Header.EncryptByteCount == 0)
                {
                    CryptoPacketWrapper wrapper = new CryptoPacketWrapper(packet, Encryptor,
                        Math.Min(maxEnryptoSize, packet.Body.ByteCount));
                    wrapper.WriteTo(stream);
                }
                else
                {
                    packet.WriteTo(stream);
                }
            }
        }

        #endregion
    }
}
