namespace System.Windows.Threading;

public static class DispatcherExtensions
{
    /// <summary>
    /// Runs the action on the dispatcher's thread, at once when already there; after the
    /// dispatcher has shut down the action is dropped.
    /// </summary>
    public static void SafeInvoke(this Dispatcher dispatcher, Action action)
    {
        if (dispatcher.HasShutdownStarted)
        {
            return;
        }

        if (dispatcher.CheckAccess())
        {
            action();
        }
        else
        {
            dispatcher.BeginInvoke(action);
        }
    }
}
