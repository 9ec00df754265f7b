/*
 * Carries the local time at which a timer tick raised its event.
 */
using System;

namespace Print.Shared.Threading
{
    public sealed class TimerElapsedEventArgs : EventArgs
    {
        public TimerElapsedEventArgs(DateTime signalTime)
        {
            SignalTime = signalTime;
        }

        public DateTime SignalTime { get; private set; }
    }
}
