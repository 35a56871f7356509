/*
 * Lists the bundled third-party license texts for the Licenses tab and tracks which one is
 * selected. Each LicenseItem gets its text through GetLicense, which loads a UTF-8 file from the
 * application's Licenses resources whenever LicenseText is read, so no file is read until the view
 * asks for one.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Screamer.Windows.Core.ApplicationModels;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Application = System.Windows.Application;

namespace Screamer.Windows.Views.Tabs.Licenses;

public class LicensesViewModel : ObservableObject, ITabViewModel
{
    // Properties

    public string DisplayName { get; } = "Licenses";
    public string Icon { get; } = Screamer.Windows.Resources.Fonts.IcoMoon.Books;
    public Core.ApplicationModels.Tab Tab { get; } = new Core.ApplicationModels.Tab(Core.ApplicationModels.TabType.Licenses);

    /// <summary>
    /// Gets or sets the background color or brush of the stream form.
    /// </summary>
    public Brush? Background { get; set; }

    /// <summary>
    /// A BindingList the view can bind to, filled once in the constructor.
    /// </summary>
    public BindingList<LicenseItem> Items { get; }

    private LicenseItem? selectedItem;

    public LicenseItem? SelectedItem
    {
        get => this.selectedItem;
        set
        {
            // Raises the change even when the same item is set again.
            this.selectedItem = value;
            this.OnPropertyChanged(nameof(this.SelectedItem));
        }
    }

    public LicensesViewModel()
    {
        this.Background = Brushes.Black;

        // Each lambda defers reading its file until that item's LicenseText is read, and reads the
        // file again on every access.
        var licenses = new[]
        {
            new LicenseItem("Ben.Demystifier", () => GetLicense("Ben.Demystifier.txt")),
            new LicenseItem("DeltaCompressionDotNet", () => GetLicense("DeltaCompressionDotNet.txt")),
            new LicenseItem("Hardcodet NotifyIcon for WPF", () => GetLicense("Hardcodet.NotifyIcon.Wpf.txt")),
            new LicenseItem("IcoMoon", () => GetLicense("IcoMoon.txt")),
            new LicenseItem("ManagedBass", () => GetLicense("ManagedBass.md")),
            new LicenseItem("Mono Cecil", () => GetLicense("Mono.Cecil.txt")),
            new LicenseItem("Polly", () => GetLicense("Polly.txt")),
            new LicenseItem("protobuf-net", () => GetLicense("protobuf-net.txt")),
            new LicenseItem("SharpCompress", () => GetLicense("SharpCompress.txt")),
            new LicenseItem("Squirrel", () => GetLicense("Squirrel.txt")),
            new LicenseItem("TinyIpc", () => GetLicense("TinyIpc.txt")),
            new LicenseItem("TinyLogger", () => GetLicense("TinyLogger.txt")),
        };

        this.Items = new BindingList<LicenseItem>(licenses);

        // Selects the first entry so a license text is shown as soon as the tab opens.
        this.SelectedItem = licenses[0];
    }

    private static string GetLicense(string filename)
    {
        // Loads a path such as Licenses/Polly.txt from the application's resources and decodes it
        // as UTF-8; disposing the reader also closes the resource stream.
        using var streamReader = new StreamReader(Application.Current.GetResourceStream($"Licenses/{filename}"), Encoding.UTF8);

        return streamReader.ReadToEnd();
    }
}
