using System;
using System.Runtime.InteropServices;

namespace libmpv.API.Interop.Win
{
    /// <summary>
    /// Win32 functions of user32.dll
    /// </summary>
    internal static class WinFunctions
    {
        /// <summary>
        /// Sets the cursor shape, a null cursor hides it. Returns the previous cursor
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetCursor")]
        internal static extern IntPtr SetCursorInternal(HandleRef hCursor);
    }
}
