// Stand-in for Xamarin.Essentials.MainThread: hands the action to the device's main thread.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            var invoker = DeviceState.MainThreadInvoker;
            if (invoker == null) action(); else invoker(action);
        }
    }
}
