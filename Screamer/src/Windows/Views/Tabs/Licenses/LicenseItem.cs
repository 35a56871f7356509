using System;

namespace Screamer.Windows.Views.Tabs.Licenses;

/// <summary>
/// The licence text is read through the delegate on every access, not cached.
/// </summary>
public class LicenseItem(string name, Func<string> readLicenseText)
{
    /// <summary>
    /// Gets the name of the license item.
    /// </summary>
    public string Name { get; } = name;

    /// <summary>
    /// Gets the license text.
    /// </summary>
    public string LicenseText => readLicenseText();

    /// <inheritdoc />
    public override string ToString() => this.Name;
}
