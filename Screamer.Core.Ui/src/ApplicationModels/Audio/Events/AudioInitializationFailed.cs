using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Audio.Events;

/// <summary>
/// The audio subsystem could not be made ready; the description tells the user why.
/// </summary>
public class AudioInitializationFailed(string description) : IEvent
{
    public string Description { get; } = description;
}
