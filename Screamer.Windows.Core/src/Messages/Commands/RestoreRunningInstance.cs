/*
 * A record command with no data, built as a SystemMessage whose scope is Broadcast.All.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.InterProcess;

namespace Screamer.Windows.Core.Messages.Commands;

public record RestoreRunningInstance() : SystemMessage(Screamer.Core.Services.Dispatcher.Models.Broadcast.All), ICommand;
