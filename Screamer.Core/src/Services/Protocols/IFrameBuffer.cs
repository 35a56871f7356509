/*
 * Disposable frame buffer that accepts written chunks of read-only bytes.
 */
using System;
using System.Reactive.Subjects;

namespace Screamer.Core.Services.Protocols;

public interface IFrameBuffer : IDisposable
{
  void Write(ReadOnlyMemory<byte> memory);
}
