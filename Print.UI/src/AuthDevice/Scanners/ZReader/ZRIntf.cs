/*
 * Native calls into the ZReader library and the shapes they pass: open a reader on a port, ask for
 * card notifications, look for a card, close. Every struct is laid out with no padding (Pack = 1)
 * and must match the native declarations field for field.
 */
using System;
using System.Runtime.InteropServices;

namespace Print.UI.Services.AuthDevice.Scanners.ZReader
{
    public static class ZRIntf
    {
        private const string LibraryName = "ZReader.dll";

        /// <summary>
        /// Opens the reader described by openParams; fills handle and, when given, info. Negative
        /// on failure.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ZR_Rd_Open(ref IntPtr handle, ref ZR_RD_OPEN_PARAMS openParams, [In, Out] ZR_RD_INFO info);

        /// <summary>
        /// Starts card notifications through settings.pfnNotifyProc; the delegate must stay alive
        /// until ZR_Rd_Close.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ZR_Rd_SetNotification(IntPtr handle, ZR_RD_NOTIFY_SETTINGS settings);

        /// <summary>
        /// Fills cardType and the 16-byte number (byte 0 the length, then the number) of the card in
        /// place; -103 and ZR_CD_UNDEF when there is none.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ZR_Rd_FindCard(IntPtr handle, ref ZR_CARD_TYPE cardType, [In, Out] byte[] number);

        /// <summary>
        /// Stops notifications and releases the handle.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
        public static extern int ZR_Rd_Close(IntPtr handle);
    }

    /// <summary>
    /// nMsg 100: a card report, nMsgParam points to a ZR_CARD_INFO; nMsg 101: the card is gone.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool ZR_RD_NOTIFYPROC(uint nMsg, IntPtr nMsgParam, IntPtr pUserData);

    public enum ZP_PORT_TYPE
    {
        ZP_PORT_UNDEF = 0,
        ZP_PORT_COM = 1
    };

    public enum ZR_CARD_TYPE
    {
        ZR_CD_UNDEF = 0,
        ZR_CD_EM = 1,
        ZR_CD_MF = 2
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct ZR_RD_OPEN_PARAMS
    {
        public ZP_PORT_TYPE nType;
        [MarshalAs(UnmanagedType.LPStr)]
        public string pszName;
        /// <summary>
        /// Port speed; 0 takes the reader's default.
        /// </summary>
        public uint nSpeed;
        /// <summary>
        /// Expected reader model; ZR_RD_UNDEF detects it.
        /// </summary>
        public ZR_RD_TYPE nRdType;
        public uint nTimeout;
        public uint nFlags;

        public ZR_RD_OPEN_PARAMS(ZP_PORT_TYPE type, string name, uint speed, ZR_RD_TYPE readerType, uint timeout, uint flags)
        {
            nType = type;
            pszName = name;
            nSpeed = speed;
            nRdType = readerType;
            nTimeout = timeout;
            nFlags = flags;
        }
    };

    /// <summary>
    /// A class so that the open call receives a pointer it fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ZR_RD_INFO
    {
        public ZR_RD_TYPE nType;
        public uint nSn;
        public uint nVersion;
    };

    /// <summary>
    /// A class so that the native side receives a pointer; it copies the settings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ZR_RD_NOTIFY_SETTINGS
    {
        /// <summary>
        /// Messages wanted; bit 0: card placed and removed.
        /// </summary>
        public uint nNMask;
        public ZR_RD_NOTIFYPROC pfnNotifyProc;
        public IntPtr pUserData;
        /// <summary>
        /// Card check period in milliseconds; 0 takes the default.
        /// </summary>
        public uint nCheckCardPeriod;
        public uint nReserved;

        public ZR_RD_NOTIFY_SETTINGS(uint mask, ZR_RD_NOTIFYPROC notifyProc, int userData, uint checkCardPeriod, uint reserved)
        {
            nNMask = mask;
            pfnNotifyProc = notifyProc;
            pUserData = new IntPtr(userData);
            nCheckCardPeriod = checkCardPeriod;
            nReserved = reserved;
        }
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ZR_CARD_INFO
    {
        public ZR_CARD_TYPE nType;
        /// <summary>
        /// Byte 0 the number's length, then the number.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] nNum;
    };
}
