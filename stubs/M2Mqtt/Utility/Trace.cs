// Small working replacement for M2Mqtt's trace hook (the library is not served): the client writes its
// errors and connection events to the listener the caller sets, filtered by TraceLevel.
using System;

namespace uPLibrary.Networking.M2Mqtt.Utility
{
    [Flags]
    public enum TraceLevel
    {
        Error = 0x01,
        Warning = 0x02,
        Information = 0x04,
        Verbose = 0x0F,
    }

    public delegate void WriteTrace(string format, params object[] args);

    public static class Trace
    {
        public static TraceLevel TraceLevel;
        public static WriteTrace TraceListener;

        internal static void WriteLine(TraceLevel level, string format, params object[] args)
        {
            if (TraceListener != null && (level & TraceLevel) > 0)
            {
                TraceListener(format, args);
            }
        }
    }
}
