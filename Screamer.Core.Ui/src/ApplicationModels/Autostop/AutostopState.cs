namespace Screamer.Core.Ui.ApplicationModels.Autostop;

/// <summary>
/// Why playback stops by itself: not at all, after muting, or after the time the user chose.
/// </summary>
public enum AutostopState
{
    Off,
    Muted,
    Manual,
}
