// Plain stand-in for the RGScreenSDK's server structs (rgserver.dll is a native screen-sharing server, not
// served): the two types 002's DllImporter passes by ref. Their fields are the SDK's and are not known here;
// nothing in the program calls the server, so the layouts stay empty.
using System.Runtime.InteropServices;

namespace Altimeter.RGScreenSDk
{
    public static class ServerStructs
    {
        /// <summary>
        /// Server start parameters
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RGSDKServerPara
        {
        }

        /// <summary>
        /// Server callbacks
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RGSDKServerFunctionCbs_t
        {
        }
    }
}
