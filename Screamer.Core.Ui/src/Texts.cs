namespace Screamer.Core.Ui;

/// <summary>
/// Texts shown to the user.
/// </summary>
public static class Texts
{
    public const string Autostop_Title = "Autostop";

    public const string Autostop_MutedDescription_1 = "The sound is muted, so playback stops in one minute.";

    public const string Autostop_ManualDescription_1 = "Playback stops in one minute.";
}
