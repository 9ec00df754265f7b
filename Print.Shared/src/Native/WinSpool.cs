/*
 * Imports the spooler's DocumentProperties and a DEVMODE layout for reading and setting a
 * printer's driver settings.
 */
using System;
using System.Runtime.InteropServices;

namespace Print.Shared.Native
{
    /// <summary>
    /// Win32 printer spooler declarations.
    /// </summary>
    public static class WinSpool
    {
        /// <summary>
        /// What DocumentProperties gives when its dialog is closed with OK.
        /// </summary>
        public const int IDOK = 1;

        /// <summary>
        /// The fields are laid out in order, matching the leading fields of the Win32 DEVMODE.
        /// dmSize plus dmDriverExtra give the byte size of the whole settings block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public ushort dmSpecVersion;
            public ushort dmDriverVersion;
            public ushort dmSize;
            public ushort dmDriverExtra;
            public uint dmFields;
        }

        /// <summary>
        /// With fMode zero, it returns the number of bytes the settings buffer needs. A negative
        /// result means failure.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DocumentProperties(IntPtr hWnd, IntPtr hPrinter, string pDeviceName,
            IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);
    }
}
