// Stand-in for Xamarin.Essentials' MainThread: runs work on the app's main thread (the one
// Xamarin.Forms' platform was initialised on), at once when already there.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (!Device.IsInvokeRequired)
                return funcTask();

            var completion = new TaskCompletionSource<T>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    completion.SetResult(await funcTask());
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }
    }
}
