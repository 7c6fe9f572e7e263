using System;
using System.Collections.Generic;

namespace DalteTec.Configurator
{
    /// <summary>
    /// Finds the top-level windows of one process
    /// </summary>
    class ProcessWindowsEnumerator
    {
        private readonly int processId;

        /// <summary>
        /// Creates an enumerator for the process with the given id
        /// </summary>
        public ProcessWindowsEnumerator(int processId)
        {
            this.processId = processId;
        }

        /// <summary>
        /// Gets the top-level windows whose owning process is this one
        /// </summary>
        public List<IntPtr> GetProcessWindows()
        {
            List<IntPtr> windows = new List<IntPtr>();
            NativeMethods.EnumWindows(delegate(IntPtr wnd, IntPtr lParam)
            {
                int owner;
                NativeMethods.GetWindowThreadProcessId(wnd, out owner);
                if (owner == processId)
                    windows.Add(wnd);
                return true;
            }, IntPtr.Zero);
            return windows;
        }
    }
}
