/*
 * Runs async work on the WPF dispatcher and awaits its inner task; with no application, nothing
 * runs.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Screamer.Core.Services.Dispatcher;

namespace Screamer.Windows.Services;

public class WpfUiMarshaler : IUiMarshaler
{
    public Task Invoke(Func<Task> task) => Application.Current?.Dispatcher?.InvokeAsync(task)?.Task.Unwrap() ?? Task.CompletedTask;
}
