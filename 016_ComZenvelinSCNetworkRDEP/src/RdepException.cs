/*
 * Protocol error derived from ApplicationException; CryptoPacketWrapper throws it when the
 * encrypted data is not whole 16-byte blocks.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP
{
    public class RdepException : ApplicationException
    {
        public RdepException()
        {
        }

        public RdepException(string message)
            : base(message)
        {
        }

        public RdepException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
