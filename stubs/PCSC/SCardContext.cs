/*
 * Stand-in for the PC/SC library: the connection to the smart card service, which lists the
 * readers under PCSC_STUB_DIR (see StubDevices.cs).
 */
using System;

namespace PCSC
{
    public class SCardContext
    {
        internal bool IsValid { get; private set; }

        public SCardError Establish(SCardScope scope)
        {
            IsValid = true;
            return SCardError.Success;
        }

        public SCardError Release()
        {
            IsValid = false;
            return SCardError.Success;
        }

        public string[] GetReaders()
        {
            checkValid();
            return StubDevices.GetReaderNames();
        }

        /// <summary>
        /// Status of the named reader, or null when there is no such reader.
        /// </summary>
        public SCardReaderState GetReaderStatus(string readerName)
        {
            checkValid();
            if (!StubDevices.ReaderExists(readerName))
                return null;

            var state = StubDevices.IsCardPresent(readerName) ? SCRState.Present : SCRState.Empty;
            return new SCardReaderState
            {
                ReaderName = readerName,
                CurrentState = state,
                EventState = state,
                UserData = IntPtr.Zero
            };
        }

        private void checkValid()
        {
            if (!IsValid)
                throw new InvalidOperationException("The context is not established.");
        }
    }
}
