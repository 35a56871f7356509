/*
 * Copies non-blank text to the Windows clipboard, retrying on COMException, then shows a system
 * notification echoing the copied text. Null, empty or whitespace text does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Polly;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher;
using Screamer.Windows.Core.Messages.Commands;

namespace Screamer.Windows.Core.Services.System;

public class SystemClipboard : ISystemClipboard
{
    /// <summary>
    /// Up to 10 retries 50 ms apart, so at most 11 attempts; if all fail the exception propagates
    /// and no notification is shown.
    /// </summary>
    private static readonly IAsyncPolicy Retry = Policy.Handle<COMException>().WaitAndRetryAsync(10, _ => TimeSpan.FromMilliseconds(50));
    private readonly IDispatcher _dispatcher;

    public SystemClipboard(IDispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    public async Task CopyToClipboard(string text)
    {
        if (text is not null && !string.IsNullOrWhiteSpace(text))
        {
            await Retry.ExecuteAsync(() =>
            {
                global::System.Windows.Clipboard.SetText(text);

                return Task.CompletedTask;
            }, true).ConfigureAwait(true);

            await _dispatcher.Execute(new ShowSystemNotification("Copied to clipboard", text, NotificationType.Information)).ConfigureAwait(true);
        }
    }
}
