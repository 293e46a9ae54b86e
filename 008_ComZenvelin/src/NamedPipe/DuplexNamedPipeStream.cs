using System;
using System.IO;
using System.IO.Pipes;

namespace Com.Zenvelin.NamedPipe
{
    /// <summary>
    /// 双向命名管道流：服务端每个实例等待一个客户端，客户端连接到同名管道
    /// </summary>
    public class DuplexNamedPipeStream : Stream
    {
        private readonly PipeStream pipe;

        public bool IsRunAsServer { get; }

        public DuplexNamedPipeStream(string pipeName, bool isServer)
        {
            IsRunAsServer = isServer;
            pipe = isServer
                ? new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous)
                : (PipeStream)new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }

        public void WaitForConnection()
        {
            ((NamedPipeServerStream)pipe).WaitForConnection();
        }

        public void Connect(int timeout)
        {
            ((NamedPipeClientStream)pipe).Connect(timeout);
        }

        public override bool CanRead => pipe.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => pipe.CanWrite;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() => pipe.Flush();
        public override int Read(byte[] buffer, int offset, int count) => pipe.Read(buffer, offset, count);
        public override void Write(byte[] buffer, int offset, int count) => pipe.Write(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                pipe.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
