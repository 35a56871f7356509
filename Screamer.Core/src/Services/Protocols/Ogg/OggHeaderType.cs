/*
 * Ogg header types; Unknown is the default zero value.
 */
namespace Screamer.Core.Services.Protocols.Ogg;

public enum OggHeaderType
{
  Unknown,
  Fresh,
  Continuation,
  BeginningOfStream,
  EndOfStream
}
