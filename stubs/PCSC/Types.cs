/*
 * Stand-in for the PC/SC library: the enums, helpers and small types its callers use.
 */
using System;

namespace PCSC
{
    public enum SCardScope
    {
        System
    }

    public enum SCardShareMode
    {
        Shared
    }

    [Flags]
    public enum SCardProtocol
    {
        Unset = 0,
        T0 = 1,
        T1 = 2,
        Any = T0 | T1
    }

    public enum SCardReaderDisposition
    {
        Leave,
        Reset
    }

    public enum SCardError
    {
        Success = 0,
        /// <summary>
        /// These members are numbered from 1 here; in the real library they carry the PC/SC error
        /// codes.
        /// </summary>
        InvalidHandle,
        UnknownReader,
        InsufficientBuffer,
        InvalidParameter
    }

    /// <summary>
    /// State of a reader as the monitor and the status request see it.
    /// </summary>
    [Flags]
    public enum SCRState
    {
        Unknown = 0x0004,
        Empty = 0x0010,
        Present = 0x0020
    }

    public static class SCardHelper
    {
        public static string StringifyError(SCardError error)
        {
            switch (error)
            {
                case SCardError.Success: return "No error.";
                case SCardError.InvalidHandle: return "The reader is not connected.";
                case SCardError.UnknownReader: return "The reader is unknown.";
                case SCardError.InsufficientBuffer: return "The receive buffer is too small.";
                case SCardError.InvalidParameter: return "A parameter is invalid.";
            }
            return error.ToString();
        }
    }

    /// <summary>
    /// Protocol control information; the stand-in needs none.
    /// </summary>
    public class SCardPCI
    {
        public static IntPtr GetPci(SCardProtocol protocol)
        {
            // This always returns zero here; the real library returns a pointer to the protocol's
            // control structure.
            return IntPtr.Zero;
        }
    }

    public class SCardReaderState
    {
        public string ReaderName { get; internal set; }
        public SCRState CurrentState { get; internal set; }
        public long CurrentStateValue { get { return (long)CurrentState; } }
        public SCRState EventState { get; internal set; }
        public long EventStateValue { get { return (long)EventState; } }
        public IntPtr UserData { get; internal set; }
    }
}
