/*
 * Declares a parameterless delegate type that yields an ILogPublisher when invoked.
 */
namespace Screamer.Core.Infrastructure.Logging.Fenvania;

public delegate ILogPublisher GetLogPublisher();
