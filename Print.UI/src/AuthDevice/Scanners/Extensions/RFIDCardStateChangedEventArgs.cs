using System;

namespace Print.UI.Services.AuthDevice.Scanners.Extensions
{
    /// <summary>
    /// A card placed on (with its data) or taken off (data null) an RFID reader.
    /// </summary>
    public class RFIDCardStateChangedEventArgs : EventArgs
    {
        public RFIDCardStateChangedEventArgs(bool isInserted, byte[] data)
        {
            IsInserted = isInserted;
            Data = data;
        }

        public bool IsInserted { get; private set; }

        /// <summary>
        /// Card number, byte 0 its length and the number's bytes after it.
        /// </summary>
        public byte[] Data { get; private set; }
    }
}
