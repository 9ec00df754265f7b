/*
 * Base of the RFID reader extensions that AuthDeviceInfo.DeviceExtension holds: connects to the
 * reader and reports card placement and removal through RFIDCardStateChanged.
 */
using System;

namespace Print.UI.Services.AuthDevice.Scanners.Extensions
{
    public abstract class RFIDDeviceExtension
    {
        protected AuthDeviceInfo mParent;

        protected RFIDDeviceExtension(AuthDeviceInfo parent, RFIDReaderType type)
        {
            mParent = parent;
            ReaderType = type;
        }

        public AuthDeviceInfo Parent
        {
            get { return mParent; }
        }

        public RFIDReaderType ReaderType { get; private set; }

        public event EventHandler<RFIDCardStateChangedEventArgs> RFIDCardStateChanged;

        public abstract bool Connect();
        public abstract void Disconnect();

        protected void onRFIDCardStateChanged(RFIDCardStateChangedEventArgs e)
        {
            var handler = RFIDCardStateChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
