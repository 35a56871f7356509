/*
 * Asynchronous playback commands, each cancellable through a CancellationToken: start, start from
 * a given URL, move to the next, and stop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Screamer.Core.Models.PlaybackControl;

public interface IPlaybackControlFeature
{
  Task StartAsync(CancellationToken cancellationToken);

  Task StartSpecificAsync(Uri url, CancellationToken cancellationToken);

  Task NextAsync(CancellationToken cancellationToken);

  Task StopAsync(CancellationToken cancellationToken);
}
