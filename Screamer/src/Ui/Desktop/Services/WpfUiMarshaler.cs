using System;
using System.Threading.Tasks;
using Screamer.Core.Services.Dispatcher;

namespace Screamer.Ui.Desktop.Services;

public class WpfUiMarshaler : IUiMarshaler
{
    /// <summary>
    /// When there is no application or dispatcher, the delegate is skipped. The returned task
    /// completes when the delegate's inner task finishes.
    /// </summary>
    public Task Invoke(Func<Task> task)
    {
        return System.Windows.Application.Current?.Dispatcher?.InvokeAsync(task)?.Task.Unwrap() ?? Task.CompletedTask;
    }
}
