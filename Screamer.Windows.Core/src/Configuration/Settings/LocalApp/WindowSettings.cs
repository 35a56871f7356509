/*
 * Stores window placement and size, and resets a negative width or height to null both after
 * loading and before saving, through the System.Text.Json callbacks.
 */
using System.Text.Json.Serialization;

namespace Screamer.Windows.Core.Configuration.Settings.LocalApp;

public class WindowSettings : IJsonOnDeserialized, IJsonOnSerializing
{
	public bool Maximized { get; set; }

	public double? LocationLeft { get; set; }

	public double? LocationTop { get; set; }

	public double? Width { get; set; }

	public double? Height { get; set; }

	public void OnDeserialized()
	{
		CheckBounds();
	}

	public void OnSerializing()
	{
		CheckBounds();
	}

	/// <summary>
	/// Null values compare false and stay null, and zero is kept; only negative values are cleared.
	/// </summary>
	private void CheckBounds()
	{
		if (Width < 0)
		{
			Width = null;
		}

		if (Height < 0)
		{
			Height = null;
		}
	}
}
