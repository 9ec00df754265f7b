/*
 * Declares the managed shapes for talking to a native card reader library: configuration structs
 * with no padding, a stdcall progress callback signature, and enums for reader models and PSK
 * settings. Field order and types must match the native layout exactly, or marshaling reads the
 * wrong bytes.
 */
#region

using System;
using System.Runtime.InteropServices;

#endregion

namespace Print.UI.Services.AuthDevice.Scanners.ZReader
{
    /// <summary>
    /// Pack = 1 drops alignment padding, and by default each bool field here marshals as a 4-byte
    /// Win32 BOOL, not one byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ZR_T57_CONFIG
    {
        public bool fXMode;
        public UInt32 nMasterKey;
        public UInt32 nDataRate;
        public UInt32 nModulation;
        public ZR_T57_PSK nPSK_CF;
        public bool fAOR;
        public bool fOTP;
        public Int32 nMaxBlock;
        public bool fPsw;
        public bool fST_Seq_Ter;
        public bool fSST_Seq_StMrk;
        public bool fFastWrite;
        public bool fInverseData;
        public bool fPOR_Delay;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ZR_M3N_CONFIG
    {
        public byte nWorkMode;
        public byte nOutZumm;
        public byte nOutTM;
        public byte nOutExit;
        public byte nOutLock;
        public byte nOutDoor;
        public byte nProt;
        public byte nFlags;
        public byte nCardFormat;
        public byte nSecurityMode;
        /// <summary>
        /// This private trailing field is part of the marshaled size, so removing it shrinks the
        /// struct.
        /// </summary>
        private ushort Reserved1;
    };

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool ZR_PROCESSCALLBACK(int nPos, int nMax, IntPtr pUserData);

    public enum ZR_RD_TYPE
    {
        ZR_RD_UNDEF = 0,
        ZR_RD_Z2U = 1,
        ZR_RD_M3A = 2,
        ZR_RD_Z2M = 3,
        ZR_RD_M3N = 4,
        ZR_RD_CPZ2MF = 5,
        ZR_RD_Z2EHR = 6,
        ZR_RD_Z2BASE = 7,
        ZR_RD_M5 = 8
    };

    public enum ZR_T57_PSK
    {
        T57_PSK_UNDEF = -1,
        T57_PSK_RF2 = 0,
        T57_PSK_RF4 = 1,
        T57_PSK_RF8 = 2,
        T57_PSK_RES = 3
    };
}
