/*
 * Supplies a log model with empty connection and message streams, so subscribers see immediate
 * completion and never receive a value.
 */
using System;
using System.Reactive.Linq;
using Screamer.Core.Messages.Events;

namespace Screamer.Core.ApplicationModels
{
    public class DesignerLogModel : ILogModel
    {
        private readonly IObservable<IStreamContextEvent> WhenConnectingImpl = Observable.Empty<IStreamContextEvent>();
        private readonly IObservable<LogMessage> WhenMessageImpl = Observable.Empty<LogMessage>();

        public DesignerLogModel()
        {
        }

        public IObservable<IStreamContextEvent> WhenConnecting => WhenConnectingImpl;
        public IObservable<LogMessage> WhenMessage => WhenMessageImpl;
    }
}
