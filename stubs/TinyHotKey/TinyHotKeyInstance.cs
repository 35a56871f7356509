// Stand-in for TinyHotKey's implementation of ITinyHotKey, the service injected into
// Screamer/src/Ui/Desktop/Services/HotKeyService.cs.
// On Windows: Win32 RegisterHotKey/UnregisterHotKey on a dedicated thread with a thread
// message loop (WM_HOTKEY). Elsewhere: registering succeeds but never fires.
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace TinyHotKey;

/// <summary>
/// Global hot keys. Register as a singleton, e.g.
/// <c>services.AddSingleton&lt;ITinyHotKey, TinyHotKeyInstance&gt;()</c>.
/// </summary>
public sealed class TinyHotKeyInstance : ITinyHotKey, IDisposable
{
    private readonly bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    private readonly ConcurrentDictionary<int, Func<Task>> callbacks = new();
    private readonly ConcurrentQueue<WorkItem> work = new();
    private readonly object gate = new();
    private Thread? thread;
    private uint threadId;
    private int nextId;
    private bool disposed;
    private bool loopEnded;

    public ITinyHotKeyRegistration RegisterHotKey(Modifier modifiers, Key key, Func<Task> callback)
    {
        if (callback is null)
        {
            throw new ArgumentNullException(nameof(callback));
        }

        if (!isWindows)
        {
            return new Registration(null);
        }

        var id = Interlocked.Increment(ref nextId);
        var registered = RunOnLoop(() =>
        {
            callbacks[id] = callback;
            if (!Native.RegisterHotKey(IntPtr.Zero, id, (uint)modifiers | Native.MOD_NOREPEAT, (uint)key))
            {
                callbacks.TryRemove(id, out _);
                return false;
            }
            return true;
        });

        return new Registration(registered ? () => RunOnLoop(() =>
        {
            callbacks.TryRemove(id, out _);
            return Native.UnregisterHotKey(IntPtr.Zero, id);
        }) : null);
    }

    public void Dispose()
    {
        lock (gate)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;

            if (thread is not null)
            {
                // Ends the loop, which releases the keys still registered.
                Native.PostThreadMessage(threadId, Native.WM_QUIT, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }

    /// <summary>Runs <paramref name="action"/> on the message-loop thread and waits for its result.</summary>
    private bool RunOnLoop(Func<bool> action)
    {
        if (Thread.CurrentThread == thread)
        {
            return action();
        }

        var item = new WorkItem(action);
        lock (gate)
        {
            // Under the lock, so the loop either runs the item or fails it when it ends.
            if (disposed || loopEnded)
            {
                return false;
            }
            EnsureThread();
            work.Enqueue(item);
            if (!Native.PostThreadMessage(threadId, Native.WM_APP, IntPtr.Zero, IntPtr.Zero))
            {
                return false;
            }
        }

        return item.Result.Task.GetAwaiter().GetResult();
    }

    private void EnsureThread()
    {
        if (thread is not null)
        {
            return;
        }

        using var ready = new ManualResetEventSlim();
        thread = new Thread(() => MessageLoop(ready)) { IsBackground = true, Name = "TinyHotKey" };
        thread.Start();
        ready.Wait();
    }

    private void MessageLoop(ManualResetEventSlim ready)
    {
        threadId = Native.GetCurrentThreadId();
        // Creates this thread's message queue before anyone posts to it.
        Native.PeekMessage(out _, IntPtr.Zero, 0, 0, Native.PM_NOREMOVE);
        ready.Set();

        while (Native.GetMessage(out var message, IntPtr.Zero, 0, 0) > 0)
        {
            if (message.message == Native.WM_HOTKEY && callbacks.TryGetValue(message.wParam.ToInt32(), out var callback))
            {
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await callback().ConfigureAwait(false);
                    }
                    catch
                    {
                        // A failing handler must not stop the hot keys.
                    }
                });
            }
            else if (message.message == Native.WM_APP)
            {
                while (work.TryDequeue(out var item))
                {
                    item.Run();
                }
            }
        }

        lock (gate)
        {
            loopEnded = true;
            while (work.TryDequeue(out var item))
            {
                item.Result.TrySetResult(false);
            }
        }

        foreach (var id in callbacks.Keys)
        {
            Native.UnregisterHotKey(IntPtr.Zero, id);
        }
        callbacks.Clear();
    }

    private sealed class WorkItem(Func<bool> action)
    {
        public TaskCompletionSource<bool> Result { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public void Run()
        {
            try
            {
                Result.TrySetResult(action());
            }
            catch (Exception exception)
            {
                Result.TrySetException(exception);
            }
        }
    }

    private sealed class Registration(Func<bool>? unregister) : ITinyHotKeyRegistration
    {
        private Func<bool>? unregister = unregister;

        public void Dispose() => Interlocked.Exchange(ref unregister, null)?.Invoke();
    }

    private static class Native
    {
        public const uint WM_QUIT = 0x0012;
        public const uint WM_HOTKEY = 0x0312;
        public const uint WM_APP = 0x8000;
        public const uint PM_NOREMOVE = 0x0000;
        public const uint MOD_NOREPEAT = 0x4000;

        [StructLayout(LayoutKind.Sequential)]
        public struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("user32.dll")]
        public static extern int GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PeekMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostThreadMessage(uint idThread, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();
    }
}
