/*
 * Stand-in for the PC/SC library: watches one reader by polling its folder under PCSC_STUB_DIR and
 * raises CardInserted when the card file appears (also when it is there at Start) and CardRemoved
 * when it goes. Events come on the monitor's own thread.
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
            var wasPresent = false;
            while (!cancellation.IsCancellationRequested)
            {
                var isPresent = StubDevices.IsCardPresent(readerName);
                if (isPresent != wasPresent && !cancellation.IsCancellationRequested)
                {
                    wasPresent = isPresent;
                    raise(readerName, isPresent);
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
