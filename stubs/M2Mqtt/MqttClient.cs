// Small working replacement for M2Mqtt's MqttClient (the library is not served): an MQTT 3.1.1 client over
// TCP, or over TLS when secure, with the members 008's MQTTApp calls: connect, subscribe, unsubscribe,
// publish (QoS 0-2), receive and keep-alive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Messages;
using uPLibrary.Networking.M2Mqtt.Utility;

namespace uPLibrary.Networking.M2Mqtt
{
    public enum MqttSslProtocols
    {
        None,
        SSLv3,
        TLSv1_0,
        TLSv1_1,
        TLSv1_2,
    }

    public enum MqttProtocolVersion
    {
        Version_3_1 = 0x03,
        Version_3_1_1 = 0x04,
    }

    public class MqttClient
    {
        private const byte CONNECT = 0x10, CONNACK = 0x20, PUBLISH = 0x30, PUBACK = 0x40, PUBREC = 0x50, PUBREL = 0x60,
            PUBCOMP = 0x70, SUBSCRIBE = 0x80, SUBACK = 0x90, UNSUBSCRIBE = 0xA0, UNSUBACK = 0xB0, PINGREQ = 0xC0;

        private readonly string brokerHostName;
        private readonly int brokerPort;
        private readonly bool secure;
        private readonly MqttSslProtocols sslProtocol;
        private readonly RemoteCertificateValidationCallback userCertificateValidationCallback;
        private readonly LocalCertificateSelectionCallback userCertificateSelectionCallback;

        private readonly object sendLock = new object();
        /// <summary>
        /// QoS 2 ids received and not yet released, so a resent PUBLISH is not delivered twice
        /// </summary>
        private readonly HashSet<ushort> inboundQos2 = new HashSet<ushort>();
        private TcpClient tcp;
        private Stream stream;
        private int lastId;
        private long keepAliveMs;
        private long lastSent;
        private long pingSent;

        public MqttProtocolVersion ProtocolVersion { get; set; } = MqttProtocolVersion.Version_3_1_1;

        public bool IsConnected { get; private set; }

        public string ClientId { get; private set; }

        public event EventHandler ConnectionClosed;
        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;
        public event EventHandler<MqttMsgPublishedEventArgs> MqttMsgPublished;
        public event EventHandler<MqttMsgSubscribedEventArgs> MqttMsgSubscribed;
        public event EventHandler<MqttMsgUnsubscribedEventArgs> MqttMsgUnsubscribed;

        public MqttClient(string brokerHostName, int brokerPort, bool secure, MqttSslProtocols sslProtocol,
            RemoteCertificateValidationCallback userCertificateValidationCallback,
            LocalCertificateSelectionCallback userCertificateSelectionCallback)
        {
            this.brokerHostName = brokerHostName;
            this.brokerPort = brokerPort;
            this.secure = secure;
            this.sslProtocol = sslProtocol;
            this.userCertificateValidationCallback = userCertificateValidationCallback;
            this.userCertificateSelectionCallback = userCertificateSelectionCallback;
        }

        /// <summary>
        /// Opens the connection and waits for CONNACK; returns its code (0 = accepted). A refused
        /// connection is closed again. Network and TLS failures throw.
        /// </summary>
        public byte Connect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
        {
            Close();
            TcpClient client = new TcpClient();
            Stream s = null;
            try
            {
                client.Connect(brokerHostName, brokerPort);
                s = client.GetStream();
                if (secure)
                {
                    SslStream ssl = new SslStream(s, false, userCertificateValidationCallback, userCertificateSelectionCallback);
                    ssl.AuthenticateAsClient(brokerHostName, null, ToSslProtocols(sslProtocol), false);
                    s = ssl;
                }
                MemoryStream body = new MemoryStream();
                bool v311 = ProtocolVersion == MqttProtocolVersion.Version_3_1_1;
                WriteString(body, v311 ? "MQTT" : "MQIsdp");
                body.WriteByte((byte)ProtocolVersion);
                byte flags = (byte)((cleanSession ? 0x02 : 0) | (username != null ? 0x80 : 0) | (password != null ? 0x40 : 0));
                body.WriteByte(flags);
                WriteUShort(body, keepAlivePeriod);
                WriteString(body, clientId ?? "");
                if (username != null) WriteString(body, username);
                if (password != null) WriteString(body, password);
                WritePacket(s, CONNECT, body.ToArray());

                client.ReceiveTimeout = 30000;
                int header = s.ReadByte();
                byte[] connack = ReadExactly(s, ReadRemainingLength(s));
                client.ReceiveTimeout = 0;
                if ((header & 0xF0) != CONNACK || connack.Length < 2)
                {
                    throw new IOException("CONNACK expected");
                }
                byte code = connack[1];
                if (code != MqttMsgConnack.CONN_ACCEPTED)
                {
                    s.Close();
                    client.Close();
                    return code;
                }
                lock (sendLock)
                {
                    tcp = client;
                    stream = s;
                    ClientId = clientId;
                    keepAliveMs = keepAlivePeriod * 1000L;
                    lastSent = Now;
                    pingSent = 0;
                    IsConnected = true;
                }
                Start(() => ReceiveLoop(s));
                Start(() => KeepAliveLoop(s));
                Trace.WriteLine(TraceLevel.Information, "MqttClient connected {0}:{1} as {2}", brokerHostName, brokerPort, clientId);
                return code;
            }
            catch
            {
                s?.Close();
                client.Close();
                throw;
            }
        }

        /// <summary>
        /// Sends a PUBLISH and returns its message id. QoS 0 counts as published once written;
        /// QoS 1 and 2 when the broker confirms (PUBACK / PUBCOMP).
        /// </summary>
        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            ushort id = NextId();
            MemoryStream body = new MemoryStream();
            WriteString(body, topic);
            if (qosLevel > 0)
            {
                WriteUShort(body, id);
            }
            body.Write(message ?? new byte[0], 0, message?.Length ?? 0);
            Send((byte)(PUBLISH | (qosLevel << 1) | (retain ? 1 : 0)), body.ToArray());
            if (qosLevel == 0)
            {
                MqttMsgPublished?.Invoke(this, new MqttMsgPublishedEventArgs(id, true));
            }
            return id;
        }

        /// <summary>
        /// Sends a SUBSCRIBE and returns its message id; SUBACK raises MqttMsgSubscribed. While not
        /// connected the request only gets its id: the caller subscribes its topics again on connect.
        /// </summary>
        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort id = NextId();
            if (IsConnected)
            {
                MemoryStream body = new MemoryStream();
                WriteUShort(body, id);
                for (int i = 0; i < topics.Length; i++)
                {
                    WriteString(body, topics[i]);
                    body.WriteByte(qosLevels[i]);
                }
                Send(SUBSCRIBE | 0x02, body.ToArray());
            }
            return id;
        }

        /// <summary>
        /// Sends an UNSUBSCRIBE and returns its message id; UNSUBACK raises MqttMsgUnsubscribed.
        /// </summary>
        public ushort Unsubscribe(string[] topics)
        {
            ushort id = NextId();
            if (IsConnected)
            {
                MemoryStream body = new MemoryStream();
                WriteUShort(body, id);
                foreach (string topic in topics)
                {
                    WriteString(body, topic);
                }
                Send(UNSUBSCRIBE | 0x02, body.ToArray());
            }
            return id;
        }

        /// <summary>
        /// Drops the connection without DISCONNECT and without raising ConnectionClosed.
        /// </summary>
        private void Close()
        {
            Stream s;
            TcpClient t;
            lock (sendLock)
            {
                s = stream;
                t = tcp;
                stream = null;
                tcp = null;
                IsConnected = false;
            }
            s?.Close();
            t?.Close();
        }

        private static long Now => DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

        private static void Start(ThreadStart start)
        {
            new Thread(start) { IsBackground = true, Name = "MqttClient" }.Start();
        }

        private ushort NextId()
        {
            int id = Interlocked.Increment(ref lastId) % 65535;
            return (ushort)(id + 1);
        }

        private static SslProtocols ToSslProtocols(MqttSslProtocols protocol)
        {
            switch (protocol)
            {
                case MqttSslProtocols.SSLv3: return SslProtocols.Ssl3;
                case MqttSslProtocols.TLSv1_0: return SslProtocols.Tls;
                case MqttSslProtocols.TLSv1_1: return SslProtocols.Tls11;
                case MqttSslProtocols.TLSv1_2: return SslProtocols.Tls12;
                default: return SslProtocols.None;
            }
        }

        /// <summary>
        /// A connection that another one has replaced, or that Close dropped, is only closed.
        /// </summary>
        private void Drop(Stream s)
        {
            lock (sendLock)
            {
                if (s != stream)
                {
                    return;
                }
            }
            Close();
            Trace.WriteLine(TraceLevel.Information, "MqttClient connection closed {0}", ClientId);
            ConnectionClosed?.Invoke(this, EventArgs.Empty);
        }

        private void Send(byte header, byte[] body)
        {
            Stream s;
            lock (sendLock)
            {
                s = stream;
                if (s == null)
                {
                    throw new InvalidOperationException("MqttClient is not connected");
                }
                try
                {
                    WritePacket(s, header, body);
                    lastSent = Now;
                    return;
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    Trace.WriteLine(TraceLevel.Error, "MqttClient send failed: {0}", ex.Message);
                }
            }
            Drop(s);
            throw new IOException("MqttClient send failed");
        }

        private void ReceiveLoop(Stream s)
        {
            try
            {
                while (true)
                {
                    int header = s.ReadByte();
                    if (header < 0)
                    {
                        break;
                    }
                    byte[] body = ReadExactly(s, ReadRemainingLength(s));
                    pingSent = 0;
                    Handle((byte)header, body);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, "MqttClient receive: {0}", ex.Message);
            }
            Drop(s);
        }

        private void Handle(byte header, byte[] body)
        {
            int pos = 0;
            switch (header & 0xF0)
            {
                case PUBLISH:
                    byte qos = (byte)((header >> 1) & 0x03);
                    string topic = ReadString(body, ref pos);
                    ushort id = qos > 0 ? ReadUShort(body, ref pos) : (ushort)0;
                    byte[] message = new byte[body.Length - pos];
                    Array.Copy(body, pos, message, 0, message.Length);
                    if (qos == 1)
                    {
                        Send(PUBACK, IdBytes(id));
                    }
                    else if (qos == 2)
                    {
                        Send(PUBREC, IdBytes(id));
                        lock (inboundQos2)
                        {
                            if (!inboundQos2.Add(id))
                            {
                                return;
                            }
                        }
                    }
                    MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(topic, message, (header & 0x08) != 0, qos, (header & 0x01) != 0));
                    break;
                case PUBACK:
                case PUBCOMP:
                    MqttMsgPublished?.Invoke(this, new MqttMsgPublishedEventArgs(ReadUShort(body, ref pos), true));
                    break;
                case PUBREC:
                    Send(PUBREL | 0x02, IdBytes(ReadUShort(body, ref pos)));
                    break;
                case PUBREL:
                    ushort released = ReadUShort(body, ref pos);
                    lock (inboundQos2)
                    {
                        inboundQos2.Remove(released);
                    }
                    Send(PUBCOMP, IdBytes(released));
                    break;
                case SUBACK:
                    ushort subId = ReadUShort(body, ref pos);
                    byte[] granted = new byte[body.Length - pos];
                    Array.Copy(body, pos, granted, 0, granted.Length);
                    MqttMsgSubscribed?.Invoke(this, new MqttMsgSubscribedEventArgs(subId, granted));
                    break;
                case UNSUBACK:
                    MqttMsgUnsubscribed?.Invoke(this, new MqttMsgUnsubscribedEventArgs(ReadUShort(body, ref pos)));
                    break;
            }
        }

        /// <summary>
        /// Sends PINGREQ once nothing was sent for the keep-alive period; a ping unanswered for
        /// another period drops the connection.
        /// </summary>
        private void KeepAliveLoop(Stream s)
        {
            while (keepAliveMs > 0)
            {
                Thread.Sleep((int)Math.Min(1000, keepAliveMs));
                lock (sendLock)
                {
                    if (s != stream)
                    {
                        return;
                    }
                }
                long now = Now;
                try
                {
                    if (pingSent != 0 && now - pingSent > keepAliveMs)
                    {
                        Trace.WriteLine(TraceLevel.Error, "MqttClient keep-alive timeout {0}", ClientId);
                        Drop(s);
                        return;
                    }
                    if (pingSent == 0 && now - lastSent >= keepAliveMs)
                    {
                        pingSent = now;
                        Send(PINGREQ, new byte[0]);
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private static void WritePacket(Stream s, byte header, byte[] body)
        {
            MemoryStream packet = new MemoryStream();
            packet.WriteByte(header);
            int length = body.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.WriteByte(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            s.Write(packet.ToArray(), 0, (int)packet.Length);
            s.Flush();
        }

        private static int ReadRemainingLength(Stream s)
        {
            int length = 0;
            int multiplier = 1;
            for (int i = 0; i < 4; i++)
            {
                int digit = s.ReadByte();
                if (digit < 0)
                {
                    throw new EndOfStreamException();
                }
                length += (digit & 0x7F) * multiplier;
                if ((digit & 0x80) == 0)
                {
                    return length;
                }
                multiplier *= 128;
            }
            throw new IOException("Malformed remaining length");
        }

        private static byte[] ReadExactly(Stream s, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = s.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return buffer;
        }

        private static byte[] IdBytes(ushort id)
        {
            return new[] { (byte)(id >> 8), (byte)(id & 0xFF) };
        }

        private static void WriteUShort(Stream s, ushort value)
        {
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)(value & 0xFF));
        }

        private static void WriteString(Stream s, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteUShort(s, (ushort)bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }

        private static ushort ReadUShort(byte[] body, ref int pos)
        {
            ushort value = (ushort)((body[pos] << 8) | body[pos + 1]);
            pos += 2;
            return value;
        }

        private static string ReadString(byte[] body, ref int pos)
        {
            int length = ReadUShort(body, ref pos);
            string value = Encoding.UTF8.GetString(body, pos, length);
            pos += length;
            return value;
        }
    }
}
