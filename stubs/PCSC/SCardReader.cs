/*
 * Stand-in for the PC/SC library: a connection to one reader under PCSC_STUB_DIR. Transmit answers
 * GET DATA (CLA FF, INS CA, P1 00) with the UID from the reader's card file followed by 90 00; with
 * no card the answer is the status 6A 82 alone. Other commands get 6D 00.
 */
using System;

namespace PCSC
{
    public class SCardReader
    {
        private const byte GetDataClass = 0xFF;
        private const byte GetDataInstruction = 0xCA;

        private readonly SCardContext mContext;
        private string mReaderName;

        public SCardReader(SCardContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            mContext = context;
            ActiveProtocol = SCardProtocol.Unset;
        }

        public SCardProtocol ActiveProtocol { get; private set; }

        public SCardError Connect(string readerName, SCardShareMode mode, SCardProtocol preferredProtocols)
        {
            if (!mContext.IsValid)
                return SCardError.InvalidHandle;
            if (!StubDevices.ReaderExists(readerName))
                return SCardError.UnknownReader;

            mReaderName = readerName;
            // The stub connects even with no card and picks T1 if it is offered, else T0; the real
            // library negotiates the protocol with the card and fails when no card is present.
            ActiveProtocol = (preferredProtocols & SCardProtocol.T1) != 0 ? SCardProtocol.T1 : SCardProtocol.T0;
            return SCardError.Success;
        }

        public SCardError Disconnect(SCardReaderDisposition disposition)
        {
            if (mReaderName == null)
                return SCardError.InvalidHandle;

            mReaderName = null;
            ActiveProtocol = SCardProtocol.Unset;
            return SCardError.Success;
        }

        public SCardError BeginTransaction()
        {
            // No exclusive lock is taken here, unlike the real call.
            return mReaderName == null ? SCardError.InvalidHandle : SCardError.Success;
        }

        public SCardError EndTransaction(SCardReaderDisposition disposition)
        {
            return mReaderName == null ? SCardError.InvalidHandle : SCardError.Success;
        }

        /// <summary>
        /// Sends a command; receiveBuffer comes back cut to the answer's length (empty on failure).
        /// </summary>
        public SCardError Transmit(IntPtr sendPci, byte[] sendBuffer, SCardPCI receivePci, ref byte[] receiveBuffer)
        {
            if (receiveBuffer == null || sendBuffer == null || sendBuffer.Length < 4)
            {
                receiveBuffer = new byte[0];
                return SCardError.InvalidParameter;
            }

            if (mReaderName == null)
            {
                receiveBuffer = new byte[0];
                return SCardError.InvalidHandle;
            }

            var answer = answerCommand(sendBuffer);
            if (answer.Length > receiveBuffer.Length)
            {
                receiveBuffer = new byte[0];
                return SCardError.InsufficientBuffer;
            }

            Array.Copy(answer, receiveBuffer, answer.Length);
            Array.Resize(ref receiveBuffer, answer.Length);
            return SCardError.Success;
        }

        private byte[] answerCommand(byte[] command)
        {
            // The stub answers GET DATA itself from the card file; the real library passes every
            // command on to the card.
            if (command[0] != GetDataClass || command[1] != GetDataInstruction)
                return new byte[] { 0x6D, 0x00 };
            if (command[2] != 0x00 || command[3] != 0x00)
                return new byte[] { 0x6A, 0x86 };

            var uid = StubDevices.ReadCardUid(mReaderName);
            if (uid == null)
                return new byte[] { 0x6A, 0x82 };

            var answer = new byte[uid.Length + 2];
            uid.CopyTo(answer, 0);
            answer[uid.Length] = 0x90;
            answer[uid.Length + 1] = 0x00;
            return answer;
        }
    }
}
