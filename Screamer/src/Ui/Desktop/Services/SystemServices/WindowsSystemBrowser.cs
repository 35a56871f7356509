/*
 * Opens a URL in the user's default Windows browser. The browser is found by reading the http
 * UserChoice ProgId from the current user's registry hive and then that ProgId's shell open
 * command. The command is split into an executable and an argument template, and the URL replaces
 * the "%1" placeholder in the template. If any part of that lookup fails, explorer.exe is given
 * the URL instead. Launch and lookup failures are logged rather than thrown to the caller.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Screamer.Core.Ui.Services.SystemServices;

namespace Screamer.Ui.Desktop.Services.SystemServices;

public partial class WindowsSystemBrowser(ILogger<WindowsSystemBrowser> logger)
    : ISystemBrowser
{
    /// <summary>
    /// Matches a double-quoted executable path followed by the rest of the command; e.g.
    /// "C:\Apps\browser.exe" --single %1 gives the path C:\Apps\browser.exe and the arguments
    /// --single %1. The match is not anchored, and a command with no quoted part does not match, so
    /// the caller falls back to explorer.exe.
    /// </summary>
    private static readonly Regex regexShell = new Regex("\"([^\"]+)\"(.*)");

    private readonly ILogger logger = logger;
    
    public void NavigateToUrl(string url)
    {
        // Strings that do not parse as absolute URIs, such as relative paths, are silently
        // ignored.
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)) return;
        NavigateToUrl(uri);
    }

    public void NavigateToUrl(Uri? uri)
    {
        if (uri is null) return;
        
        try
        {
            ProcessStartInfo startInfo = GetProcessStartInfo(uri);
            LogLaunchBrowser(startInfo.FileName, startInfo.Arguments);
            Process.Start(startInfo);

        }
        catch (Exception e)
        {
            LogLaunchError(e, uri);
        }
    }

    private ProcessStartInfo GetProcessStartInfo(Uri uri)
    {
        if (!TryResolveDefaultBrowser(out var path, out var arguments))
        {
            // Fallback when no default browser can be resolved: explorer.exe receives the URL as
            // its only argument.
            return new ProcessStartInfo("explorer.exe", uri.OriginalString);
        }
        
        // If the template has no "%1", the URL is not passed to the browser at all.
        return new ProcessStartInfo(path, arguments.Replace("%1", uri.OriginalString));
    }

    private bool TryResolveDefaultBrowser(out string path, out string arguments)
    {
        path = string.Empty;
        arguments = string.Empty;
        
        try
        {
            // Registry.GetValue returns null when the key is absent, and the null-or-whitespace
            // checks below treat that as "not resolved".
            var browserProgId = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice", "Progid", null)!;
            
            if (string.IsNullOrWhiteSpace(browserProgId)) return false;
            
            var shellCommand = (string)Registry.GetValue(@$"HKEY_CLASSES_ROOT\{browserProgId}\shell\open\command", null, null)!;

            if (string.IsNullOrWhiteSpace(shellCommand)) return false;
            
            var match = RegexShell().Match(shellCommand);

            if (!match.Success) return false;
            
            path = match.Groups[1].Value.Trim();
            arguments = match.Groups[2].Value.Trim();
            
            return true;
        }
        catch (Exception exception)
        {
            LogResolveError(exception);
            return false;
        }
    }
    
    private static Regex RegexShell()
    {
        return regexShell;
    }

    [LoggerMessage(0, LogLevel.Information, "Launching browser {filename} {arguments}")]
    private partial void LogLaunchBrowser(string filename, string arguments);

    [LoggerMessage(1, LogLevel.Warning, "Could not launch external browser with URL {url}")]
    private partial void LogLaunchError(Exception exception, Uri url);

    [LoggerMessage(2, LogLevel.Warning, "Failed resolving the default browser")]
    private partial void LogResolveError(Exception exception);
}
