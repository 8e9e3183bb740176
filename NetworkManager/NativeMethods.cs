/*
 * Declares kernel32's CloseHandle for releasing Win32 handles; SetLastError keeps the failure code
 * readable.
 */
using System;
using System.Runtime.InteropServices;

namespace NetworkManager
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);
    }
}
