using System;
using System.Windows.Threading;

namespace JalviBex.UI.AppFileControl.Helpers
{
    /// <summary>
    /// Queues an action for the UI thread.
    /// </summary>
    internal interface IUiActionExecutor
    {
        void ExecuteAsync(Action action);
    }

    internal class UiActionExecutor : IUiActionExecutor
    {
        private readonly Dispatcher _dispatcher;

        public UiActionExecutor(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void ExecuteAsync(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }
    }
}
