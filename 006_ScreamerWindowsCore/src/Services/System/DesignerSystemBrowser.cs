using System;

namespace Screamer.Windows.Core.Services.System;

/// <summary>
/// No-op browser for design time.
/// </summary>
public class DesignerSystemBrowser : ISystemBrowser
{
    public void NavigateToUrl(string url) { }

    public void NavigateToUrl(Uri uri) { }
}
