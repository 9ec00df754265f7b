/*
 * Stand-in for the PC/SC library: watches one reader by polling its folder under PCSC_STUB_DIR
 * every 150 ms and raises CardInserted when a card file appears (also when it is there at Start)
 * and CardRemoved when it goes. Start fails for an unknown reader. Events come on the monitor's
 * own thread.
 */
using System;
using System.Threading;

namespace PCSC
{
    public delegate void CardInsertedEvent(object sender, CardStatusEventArgs e);
    public delegate void CardRemovedEvent(object sender, CardStatusEventArgs e);

    public class CardStatusEventArgs : EventArgs
    {
        public CardStatusEventArgs(string readerName, SCRState state)
        {
            ReaderName = readerName;
            State = state;
        }

        public string ReaderName { get; private set; }
        public SCRState State { get; private set; }
    }

    public class SCardMonitor
    {
        private const int PollInterval = 150;

        private readonly object mLock = new object();
        private Thread mThread;
        private CancellationTokenSource mCancellation;

        public SCardMonitor(SCardContext context, SCardScope scope, bool releaseContext)
        {
            if (context == null)
                throw new ArgumentNullException("context");
        }

        public event CardInsertedEvent CardInserted;
        public event CardRemovedEvent CardRemoved;

        public void Start(string readerName)
        {
            if (readerName == null)
                throw new ArgumentNullException("readerName");
            if (!StubDevices.ReaderExists(readerName))
                throw new InvalidOperationException("Unknown reader: " + readerName);

            lock (mLock)
            {
                Cancel();
                var cancellation = new CancellationTokenSource();
                mCancellation = cancellation;
                mThread = new Thread(() => watch(readerName, cancellation.Token))
                {
                    IsBackground = true,
                    Name = "SCardMonitor " + readerName
                };
                mThread.Start();
            }
        }

        public void Cancel()
        {
            lock (mLock)
            {
                if (mCancellation != null)
                    mCancellation.Cancel();
                if (mThread != null && mThread != Thread.CurrentThread)
                    mThread.Join();
                mThread = null;
                mCancellation = null;
            }
        }

        private void watch(string readerName, CancellationToken cancellation)
        {
            // A change is reported once two readings in a row agree, so a card file caught half
            // written is not taken for a removal; another UID in place is a removal and an insert.
            string reported = null;
            string before = null;
            var hasBefore = false;
            while (!cancellation.IsCancellationRequested)
            {
                var uid = StubDevices.ReadCardUid(readerName);
                var reading = uid == null ? null : BitConverter.ToString(uid);
                var steady = hasBefore && reading == before;
                before = reading;
                hasBefore = true;

                if (steady && reading != reported && !cancellation.IsCancellationRequested)
                {
                    if (reported != null)
                        raise(readerName, false);
                    if (reading != null)
                        raise(readerName, true);
                    reported = reading;
                }

                cancellation.WaitHandle.WaitOne(PollInterval);
            }
        }

        private void raise(string readerName, bool isPresent)
        {
            try
            {
                if (isPresent)
                {
                    var handler = CardInserted;
                    if (handler != null)
                        handler(this, new CardStatusEventArgs(readerName, SCRState.Present));
                }
                else
                {
                    var handler = CardRemoved;
                    if (handler != null)
                        handler(this, new CardStatusEventArgs(readerName, SCRState.Empty));
                }
            }
            catch (Exception e)
            {
                // A handler's failure must not end the monitor thread (it would end the process).
                Console.Error.WriteLine("SCardMonitor: event handler failed: " + e);
            }
        }
    }
}
