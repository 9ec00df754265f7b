/*
 * Imports the Win32 global memory calls. GlobalLock gives a pointer into a movable block,
 * GlobalUnlock ends that lock, and GlobalFree releases the handle. Each lock needs a matching
 * unlock before the handle is freed.
 */
using System;
using System.Runtime.InteropServices;

namespace Print.Shared.Native
{
    /// <summary>
    /// Win32 global memory declarations.
    /// </summary>
    public static class Kernel32
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GlobalFree(IntPtr hMem);
    }
}
