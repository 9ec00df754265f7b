using System;
using System.Threading;

namespace Print.Shared.Threading
{
    public static class ThreadExecutor
    {
        /// <summary>
        /// The UI thread's context, given by the shell when it starts on the UI thread.
        /// </summary>
        public static SynchronizationContext UIContext { get; set; }

        public static void ExecuteOnPool(Action action)
        {
            ThreadPool.QueueUserWorkItem(_ => action());
        }

        /// <summary>
        /// Posts action to the UI thread; runs it here when no UI thread has been given.
        /// </summary>
        public static void ExecuteOnUIThread(Action action)
        {
            var context = UIContext;
            if (context == null)
                action();
            else
                context.Post(_ => action(), null);
        }

        public static void Sleep(TimeSpan time)
        {
            Thread.Sleep(time);
        }
    }
}
