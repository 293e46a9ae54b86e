/*
 * Reports a serial port name and a time string; DEVID defaults to the Screen device byte, 32.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace MateLuncher.Data.SCH
{
    public class COMState
    {
        public byte DEVID { get; set; } = (byte)DevIdType.Screen;
        public string Com { get; set; }
        public string DateTime { get; set; }
    }
}
