using System;
using System.Runtime.InteropServices;

namespace DalteTec.Configurator
{
    /// <summary>
    /// Window messages posted to the relay
    /// </summary>
    enum WindowMessage : uint
    {
        /// <summary>
        /// WM_QUIT, which ends a message loop
        /// </summary>
        Quit = 0x0012
    }

    /// <summary>
    /// Calls into user32.dll
    /// </summary>
    static class NativeMethods
    {
        /// <summary>
        /// Called by EnumWindows for each top-level window; returning false ends the enumeration
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr wnd, IntPtr lParam);

        /// <summary>
        /// Posts a message to a window's queue without waiting for it to be handled
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(HandleRef wnd, WindowMessage msg, IntPtr wParam,
            IntPtr lParam);

        /// <summary>
        /// Calls back for each top-level window
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        /// <summary>
        /// Gets the id of the process that created a window
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr wnd, out int processId);
    }
}
