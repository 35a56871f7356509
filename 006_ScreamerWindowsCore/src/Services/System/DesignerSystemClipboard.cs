using System.Threading.Tasks;

namespace Screamer.Windows.Core.Services.System;

/// <summary>
/// No-op clipboard for design time.
/// </summary>
public class DesignerSystemClipboard : ISystemClipboard
{
    public Task CopyToClipboard(string text)
    {
        return Task.CompletedTask;
    }
}
