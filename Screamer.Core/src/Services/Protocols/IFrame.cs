/*
 * A frame that exposes its bytes as read-only memory.
 */
using System;

namespace Screamer.Core.Services.Protocols;

public interface IFrame
{
  ReadOnlyMemory<byte> Data { get; }
}
