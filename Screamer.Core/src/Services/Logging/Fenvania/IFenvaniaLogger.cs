/*
 * Logger contract taking a message, an exception and a LogLevel.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Screamer.Core.Services.Logging.Fenvania;

public interface IFenvaniaLogger
{
  void Log(string message, Exception exception, LogLevel logLevel);
}
