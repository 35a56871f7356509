/*
 * At host start, registers the screamer URL protocol for the current user under Software\Classes,
 * so the shell launches this executable with the clicked URL as its argument. Registration is
 * skipped when the main module is a .dll, and any failure is swallowed, so startup never fails
 * because of it.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
#pragma warning disable MA0046, MA0003

namespace Screamer.Core.Ui.Services;

public class RegistryHandler :
    IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken)
    {
        RegisterScreamApplication();

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private static void RegisterScreamApplication()
    {
        try
        {
            var currentLocation = Process.GetCurrentProcess().MainModule?.FileName;

            if (currentLocation?.EndsWith(".dll", StringComparison.Ordinal) == true)
            {
                return;
            }

            using var root = Registry.CurrentUser.OpenSubKey("Software\\Classes", true) ??
                             throw new InvalidOperationException("Unable to open windows explorer registry");
            using var scream = root.CreateOrOpenSubKey("screamer");
            
            scream.SetValue("URL Protocol", string.Empty, RegistryValueKind.String);

            using (var icon = scream.CreateOrOpenSubKey("DefaultIcon"))
            {
                // The ,1 suffix selects the icon resource at index 1 of the executable.
                icon.SetValue(string.Empty, $"{currentLocation},1");
            }

            using var shell = scream.CreateOrOpenSubKey("shell");
            using var open = shell.CreateOrOpenSubKey("open");
            using var command = open.CreateOrOpenSubKey("command");

            // The shell replaces %1 with the full URL; both parts are quoted so paths and URLs
            // containing spaces stay single arguments.
            command.SetValue(string.Empty, $"\"{currentLocation}\" \"%1\"");
        }
        catch (Exception)
        {
            // don't care
        }
    }
}
