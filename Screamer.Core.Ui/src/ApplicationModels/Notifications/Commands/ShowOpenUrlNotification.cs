/*
 * A command with no data, so only its type identifies it.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Ui.ApplicationModels.Notifications.Commands;

public class ShowOpenUrlNotification : ICommand;
