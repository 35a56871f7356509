/*
 * Record command carrying a Uri and a Broadcast scope, which it also passes on to the
 * SystemMessage base.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;
using Screamer.Core.Services.InterProcess;
using Screamer.Core.Services.Dispatcher.Models;
using Microsoft.Toolkit.Diagnostics;

namespace Screamer.Windows.Core.Messages.Commands;

public record HandleResourceUri(Uri Uri, Broadcast Broadcast) : SystemMessage(Broadcast), ICommand;
