using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Windows.Input;
using Com.Zenvelin.Utils;

namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// Input goes through SendInput, so the keys reach whichever window has OS focus, not only this
    /// application.
    /// </summary>
    public static class KeyboardHelper
    {
        #region Methods and Events

        /// <summary>
        /// Generates a KeyDown event for the specified key.
        /// </summary>
        /// <param name="key">The key to press.</param>
        public static void Press(Key key)
        {
            SendKeyboardInput(key, true);
        }

        /// <summary>
        /// Generates a KeyUp event for the specified key.
        /// </summary>
        /// <param name="key">The key to release.</param>
        public static void Release(Key key)
        {
            SendKeyboardInput(key, false);
        }

        /// <summary>
        /// Releases all keys currently held down.
        /// </summary>
        public static void Reset()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                // Key.None is skipped. Enum.GetValues includes alias values such as Enter and
                // Return, so a held key can be released more than once.
                if (key != Key.None && (Keyboard.GetKeyStates(key) & KeyStates.Down) > 0)
                {
                    Release(key);
                }
            }
        }

        /// <summary>
        /// Generates a KeyDown and a KeyUp event in succession for the specified key.
        /// </summary>
        /// <param name="key">The key to type.</param>
        public static void Type(Key key)
        {
            // There is no delay between press and release.
            Press(key);
            Release(key);
        }

        /// <summary>
        /// Generates keyboard input for the specified key.
        /// </summary>
        /// <param name="key">The key to act upon.</param>
        /// <param name="press">True for KeyDown, false for KeyUp.</param>
        [PermissionSet(SecurityAction.Assert, Name = "FullTrust")]
        private static void SendKeyboardInput(Key key, bool press)
        {
            PermissionSet set = new PermissionSet(PermissionState.Unrestricted);
            set.Demand();

            NativeMethods.INPUT input = new NativeMethods.INPUT();
            // The value 1 selects the keyboard part of the union filled below.
            input.type = 1;
            input.union.keyboardInput.wVk = (short)KeyInterop.VirtualKeyFromKey(key);
            // Mode 0 maps the virtual key to a scan code. A zero result leaves the extra flag off.
            input.union.keyboardInput.wScan = (short)NativeMethods.MapVirtualKey(input.union.keyboardInput.wVk, 0);
            int flags = 0;
            if (input.union.keyboardInput.wScan > 0)
            {
                flags |= 8;
            }
            if (!press)
            {
                // This bit marks the event as a key release.
                flags |= 2;
            }
            input.union.keyboardInput.dwFlags = flags;
            input.union.keyboardInput.time = 0;
            input.union.keyboardInput.dwExtraInfo = new IntPtr(0);
            // SendInput returns how many events were inserted. Zero means none were, and the Win32
            // error is raised.
            if (NativeMethods.SendInput(1, ref input, Marshal.SizeOf(input)) == 0)
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        #endregion
    }
}
