/*
 * Event with no data; subscribers react to its type alone.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Tabs.Events;

public class AddUserStationOpened : IEvent
{
}
