/*
 * Builds the Licenses tab's list of bundled third-party license entries. Each entry holds a
 * display name and a delegate that reads its text from an application resource under "Licenses/".
 * The text is read only when LicenseText is accessed, not when the list is built. The constructor
 * fills the bound list and selects the first entry so a license shows straight away.
 */
using Screamer.Core.Ui.ApplicationModels.Tabs;
using Screamer.Ui.Desktop.Assets.Fonts;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Screamer.Ui.Desktop.Views.Tabs.Licenses;

public class LicenseItem
{
    /// <summary>
    /// Invoked on every read of LicenseText with no caching, so each read opens and decodes the
    /// resource again.
    /// </summary>
    private readonly Func<string> readLicenseText;

    public string Name { get; }

    public string LicenseText => readLicenseText.Invoke();

    public LicenseItem(string name, Func<string> readLicenseText)
    {
        Name = name;
        this.readLicenseText = readLicenseText;
    }

    /// <summary>
    /// Returns Name so a control that shows the item without a template displays the library name.
    /// </summary>
    public override string ToString() => Name;
}

public class LicensesViewModel : ObservableObject, ITabViewModel
{
    private LicenseItem? selectedItem;

    public string DisplayName { get; } = "Licenses";

    public string Icon { get; } = IcoMoon.Books;

    public Brush? Background { get; set; }

    public Tab Tab { get; } = new Tab(TabType.Licenses);

    public BindingList<LicenseItem> Items { get; }

    public LicenseItem? SelectedItem
    {
        get => selectedItem;

        set
        {
            selectedItem = value;
            // Raises the change notification on every assignment, including when the same item is
            // assigned again.
            OnPropertyChanged(nameof(SelectedItem));
        }
    }

    public LicensesViewModel()
    {
        Background = Brushes.Black;

        LicenseItem[] licenses =
        [
            new (
                "Ben.Demystifier",
                () => GetLicense("Ben.Demystifier.txt")),

            new (
                "H.NotifyIcon",
                () => GetLicense("H.NotifyIcon.txt")),

            new (
                "IcoMoon",
                () => GetLicense("IcoMoon.txt")),

            new (
                "ManagedBass",
                () => GetLicense("ManagedBass.md")),

            new (
                "MessagePack",
                () => GetLicense("MessagePack.txt")),

            new (
                "Polly",
                () => GetLicense("Polly.txt")),

            new (
                "PolySharp",
                () => GetLicense("PolySharp.txt")),

            new (
                "Squirrel",
                () => GetLicense("Squirrel.txt")),

            new (
                "TextCopy",
                () => GetLicense("TextCopy.txt")),

            new (
                "TinyIpc",
                () => GetLicense("TinyIpc.txt")),

            new (
                "TinyLogger",
                () => GetLicense("TinyLogger.txt"))
        ];

        Items = new BindingList<LicenseItem>(licenses);

        // The array literal above is non-empty, so index 0 ("Ben.Demystifier") is always valid
        // here.
        SelectedItem = licenses[0];
    }

    /// <summary>
    /// Builds a relative resource URI such as "Licenses/Polly.txt" or "Licenses/ManagedBass.md",
    /// decodes the stream as UTF-8, and lets the using declaration dispose the reader when the
    /// method returns.
    /// </summary>
    private static string GetLicense(string filename)
    {
        using StreamReader sr =
            new(
                Application.GetResourceStream(new Uri($"Licenses/{filename}", UriKind.Relative))!.Stream,
                Encoding.UTF8);

        return sr.ReadToEnd();
    }
}
