using System;
using System.Runtime.InteropServices;

namespace DisplayMessage.Resources
{
    /// <summary>
    /// Window calls of user32 used by the dialogs.
    /// </summary>
    public static class WindowBehavior
    {
        /// <summary>
        /// Brings the window with the given handle to the foreground.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
