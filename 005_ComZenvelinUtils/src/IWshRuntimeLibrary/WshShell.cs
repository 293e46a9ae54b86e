using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// WScript.Shell (Windows Script Host) through its IWshShell dispatch interface; only
    /// CreateShortcut is declared. Calls go through IDispatch by DispId, so only the DispIds need
    /// to match. "new WshShell()" creates the WshShellClass coclass.
    /// </summary>
    [ComImport]
    [Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [CoClass(typeof(WshShellClass))]
    public interface WshShell
    {
        /// <summary>
        /// Returns an IWshShortcut for a .lnk path (an existing one is loaded); nothing is written
        /// until its Save runs.
        /// </summary>
        [DispId(0x3ea)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    /// <summary>
    /// CLSID of WScript.Shell.
    /// </summary>
    [ComImport]
    [Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")]
    public class WshShellClass
    {
    }
}
