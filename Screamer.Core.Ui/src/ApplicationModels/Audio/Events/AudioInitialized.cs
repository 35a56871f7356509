using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Audio.Events;

/// <summary>
/// The audio subsystem is ready; its device list may have changed.
/// </summary>
public class AudioInitialized : IEvent
{
}
