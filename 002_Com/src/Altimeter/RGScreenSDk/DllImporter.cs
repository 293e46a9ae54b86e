/*
 * Declares P/Invoke entry points into a native screen-sharing server library, loaded from a
 * relative path under libs. Every function uses the Cdecl calling convention and returns an Int32
 * status. Rg_sdk_server_init takes a parameter struct and a callback table by reference. The
 * others take an IntPtr handle, and capture also takes its path as an unmanaged pointer, so
 * callers must marshal the string themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace Altimeter.RGScreenSDk
{
    /// <summary>
    /// Internal and static, so only this assembly can call these. The DLL loads lazily on the first
    /// call to any function here, so a missing file shows up as DllNotFoundException at that call
    /// and not at startup.
    /// </summary>
    static class DllImporter
    {
        /// <summary>
        /// 初始化一个屏幕共享SDK Server
        /// </summary>
        [DllImport("libs\\zenvelin\\RGScreenSDK\\rgserver.dll", EntryPoint = "rg_sdk_server_init", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 Rg_sdk_server_init(ref ServerStructs.RGSDKServerPara rG_SDK_ServerPara, ref ServerStructs.RGSDKServerFunctionCbs_t rG_SDK_ServerFunctionCbs_T);

        /// <summary>
        /// 关闭显示连接
        /// </summary>
        [DllImport("libs\\zenvelin\\RGScreenSDK\\rgserver.dll", EntryPoint = "rg_sdk_server_displayDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 Rg_sdk_server_displayDisconnect(IntPtr handle);

        /// <summary>
        /// 关闭客户端连接
        /// </summary>
        [DllImport("libs\\zenvelin\\RGScreenSDK\\rgserver.dll", EntryPoint = "rg_sdk_server_clientDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 Rg_sdk_server_clientDisconnect(IntPtr handle);

        /// <summary>
        /// 屏幕抓图接口
        /// </summary>
        [DllImport("libs\\zenvelin\\RGScreenSDK\\rgserver.dll", EntryPoint = "rg_sdk_server_capture", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 Rg_sdk_server_capture(IntPtr handle, IntPtr path);

        /// <summary>
        /// 刷新屏幕
        /// </summary>
        [DllImport("libs\\zenvelin\\RGScreenSDK\\rgserver.dll", EntryPoint = "rg_sdk_server_UpdateTexture", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 Rg_sdk_server_UpdateTexture(IntPtr handle);
    }
}
