/*
 * Event with no data; only its type signals to subscribers.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Tabs.Events;

public class TabsRestored : IEvent
{
}
