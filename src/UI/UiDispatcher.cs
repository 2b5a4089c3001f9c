using System;
using System.Threading;
using System.Windows.Threading;

namespace BeOpen.Front.UI
{
    /// <summary>
    /// Runs the plug-in's windows on one STA thread with its own dispatcher, started on first use.
    /// </summary>
    public static class UiDispatcher
    {
        private static readonly Lazy<Dispatcher> UiThreadDispatcher = new Lazy<Dispatcher>(StartUiThread);

        /// <summary>
        /// Runs the action on the UI thread and waits for it; on that thread it runs at once.
        /// </summary>
        public static void DispatcherCallback(Action action)
        {
            var dispatcher = UiThreadDispatcher.Value;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        private static Dispatcher StartUiThread()
        {
            Dispatcher dispatcher = null;
            using (var started = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    started.Set();
                    Dispatcher.Run();
                }) { IsBackground = true, Name = "DalmeNix UI" };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                started.Wait();
            }

            return dispatcher;
        }
    }
}
