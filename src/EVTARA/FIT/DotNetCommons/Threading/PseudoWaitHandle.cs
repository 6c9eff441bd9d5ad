using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    public static class PseudoWaitHandle
    {
        /// <summary>
        /// Runs the action on another thread and returns once it has ended. The calling thread's
        /// dispatcher keeps pumping meanwhile, so the action may Invoke back onto it; an exception
        /// from the action is thrown again here.
        /// </summary>
        public static void RunAndWait(Action action)
        {
            ExceptionDispatchInfo error = null;
            var frame = new DispatcherFrame();
            var dispatcher = Dispatcher.CurrentDispatcher;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
                finally
                {
                    // Ended through the dispatcher, so that the pumping loop wakes to see it.
                    dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => frame.Continue = false));
                }
            });
            thread.IsBackground = true;
            thread.Start();
            Dispatcher.PushFrame(frame);

            if (error != null)
                error.Throw();
        }
    }
}
