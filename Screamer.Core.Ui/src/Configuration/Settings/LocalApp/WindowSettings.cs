/*
 * Holds the saved window state, meaning maximized, position and size, and clears a negative width
 * or height both after loading it from JSON and before saving it.
 */
using System.Text.Json.Serialization;
using Screamer.Core.Configuration.Settings;

namespace Screamer.Core.Ui.Configuration.Settings.LocalApp;

public class WindowSettings : IJsonOnDeserialized, IJsonOnSerializing
{
    public bool Maximized { get; set; }

    public double? LocationLeft { get; set; }

    public double? LocationTop { get; set; }

    public double? Width { get; set; }

    public double? Height { get; set; }

    public void OnDeserialized() => ClearNegativeSizes();

    public void OnSerializing() => ClearNegativeSizes();

    private void ClearNegativeSizes()
    {
        // The pattern is false for null, so null stays null. A Width of -1 becomes null, while 0
        // is kept.
        if (Width is < 0)
        {
            Width = null;
        }

        if (Height is < 0)
        {
            Height = null;
        }
    }
}
