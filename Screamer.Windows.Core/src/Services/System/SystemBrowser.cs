/*
 * Opens URLs in the user's default browser. The browser executable and argument template come from
 * the registry: the ProgId chosen for http, then that ProgId's open command. If that lookup fails,
 * only http and https URLs fall back to a shell-executed start. Launch failures are logged rather
 * than thrown, and a LinkOpened event is published after a successful start.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Screamer.Core.Services.Dispatcher;
using Screamer.Windows.Core.Messages.Events;
#pragma warning disable MA0004, MA0018

namespace Screamer.Windows.Core.Services.System;

public partial class SystemBrowser : ISystemBrowser
{
    private readonly IDispatcher _dispatcher;
    private readonly ILogger _logger;

    public SystemBrowser(IDispatcher dispatcher, ILogger<SystemBrowser> logger)
    {
        _dispatcher = dispatcher;
        _logger = logger;
    }

    public void NavigateToUrl(string url)
    {
        // Strings that do not parse as absolute URIs are dropped silently.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return;
        }

        NavigateToUrl(uri);
    }

    // Open browser from registry
    public void NavigateToUrl(Uri? uri)
    {
        if (uri == null)
        {
            return;
        }

        try
        {
            var start = GetBrowserStartInfo(uri);

            Log(start.FileName, start.Arguments);

            Process.Start(start);

            // The publish task is discarded, so callers don't wait for LinkOpened handlers.
            _ = _dispatcher.Publish(new LinkOpened(uri));
        }
        catch (Exception ex)
        {
            // Any failure, including the InvalidOperationException for other schemes when no
            // registry browser is found, is logged and not rethrown.
            Log(ex, uri);
        }
    }

    private ProcessStartInfo GetBrowserStartInfo(Uri uri)
    {
        if (!ReadRegistryBrowserStartInfo(out var fileName, out var argumentsTemplate))
        {
            // Without a registry browser, any scheme other than http or https throws, which the
            // caller logs.
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                throw new InvalidOperationException("No default browser is registered for this URL");
            }

            return new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true };
        }

        // Every %1 in the template is replaced with the absolute URI, so a template of --a "%1"
        // with a URI u gives --a "u".
        return new ProcessStartInfo(fileName, argumentsTemplate.Replace("%1", uri.AbsoluteUri));
    }

    private bool ReadRegistryBrowserStartInfo(out string launcher, out string arguments)
    {
        launcher = string.Empty;
        arguments = string.Empty;

        try
        {
            // GetValue returns null when the key or value is missing, which the whitespace check
            // then treats as no browser; a non-string value makes the cast throw and ends in the
            // catch.
            var userChoiceKeyValue = (string)Registry.GetValue(
                "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\Shell\\Associations\\URLAssociations\\http\\UserChoice",
                "ProgId", null)!;

            if (string.IsNullOrWhiteSpace(userChoiceKeyValue))
            {
                return false;
            }

            var commandKeyValue = (string)Registry.GetValue(
                $@"HKEY_CLASSES_ROOT\{userChoiceKeyValue}\shell\open\command",
                default, null)!;

            if (string.IsNullOrWhiteSpace(commandKeyValue))
            {
                return false;
            }

            // Group 1 takes everything up to and including "exe" without the surrounding
            // quotes, group 2 the rest. For "\"C:\\b\\x.exe\" --a \"%1\"" this gives "C:\\b\\x.exe"
            // and "--a \"%1\"".
            var match = Regex.Match(commandKeyValue, @"""*([^%]+exe)""*\s*(.*)");

            if (!match.Success)
            {
                return false;
            }

            launcher = match.Groups[1].Value.Trim();
            arguments = match.Groups[2].Value.Trim();

            return true;
        }
        catch (Exception ex)
        {
            Log(ex);

            return false;
        }
    }

    [LoggerMessage(EventId = 0, Level = LogLevel.Information, Message = "Launching browser {filename} {arguments}")]
    private partial void Log(string filename, string arguments);

    [LoggerMessage(EventId = 1, Level = LogLevel.Warning, Message = "Could not launch external browser with URL {url}")]
    private partial void Log(Exception ex, Uri url);

    [LoggerMessage(EventId = 2, Level = LogLevel.Warning, Message = "Failed resolving the default browser")]
    private partial void Log(Exception ex);
}
