/*
 * Frame buffer that also exposes received frames of type TFrame as an observable.
 */
using System;
using System.Reactive.Subjects;

namespace Screamer.Core.Services.Protocols;

public interface IFrameBuffer<TFrame> : IFrameBuffer
{
  IObservable<TFrame> WhenFrameReceived { get; }
}
