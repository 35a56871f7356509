/*
 * Contract for opening a URL, given either as a string or as a Uri.
 */
using System;

namespace Screamer.Windows.Core.Services.System;

public interface ISystemBrowser
{
    public void NavigateToUrl(string url);

    public void NavigateToUrl(Uri uri);
}
