using System;

namespace alvaza.PageModels
{
    /// <summary>
    /// Runs the action once, on the first Dispose.
    /// </summary>
    public class DisposableAction : IDisposable
    {
        private Action action;

        public DisposableAction(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            var toRun = action;
            action = null;
            toRun?.Invoke();
        }
    }
}
