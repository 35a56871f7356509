/*
 * Pairs a stream context with a log message's type and text.
 */
using System;
using Screamer.Core.Models;

namespace Screamer.Core.ApplicationModels
{
    public record LogMessage(StreamContext Context, LogMessageType MessageType, String Message);
}
