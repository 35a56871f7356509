/*
 * LogMessageType names connection states and stream metadata kinds; ILogModel exposes one stream
 * of connecting events and one of log messages.
 */
using Screamer.Core.Messages.Events;
using Screamer.Core.Services.Dispatcher.Messengers;
using System;

namespace Screamer.Core.ApplicationModels
{
    public enum LogMessageType
    {
        Connecting,
        Aborting,
        Connected,
        Stalled,
        Resumed,
        Stopped,

        Title,
        Track,
        URL
    }

    public interface ILogModel
    {
        IObservable<IStreamContextEvent> WhenConnecting { get; }

        IObservable<LogMessage> WhenMessage { get; }
    }
}
