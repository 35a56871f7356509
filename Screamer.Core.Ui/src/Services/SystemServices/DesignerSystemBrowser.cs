/*
 * Implements ISystemBrowser with methods that ignore the URL and do nothing.
 */
using System;

namespace Screamer.Core.Ui.Services.SystemServices;

public class DesignerSystemBrowser : ISystemBrowser
{
    public void NavigateToUrl(string url) { }

    public void NavigateToUrl(Uri uri) { }
}
