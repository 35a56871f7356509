using ManagedBass;
using Screamer.Core.Services.Tasks;

internal sealed partial class PlaybackStopper
{
  private SyncProcedure? _freeProcedure;
  private int _freeSync;

  /// <summary>
  /// Watches the output stream: freed while playing, by the device going away, it stops the
  /// session.
  /// </summary>
  public void BeginPlayback()
  {
    _freeProcedure ??= (_, _, _, _) =>
    {
      _stoppedCount++;
      SafeTask.Run(StopAsync, _logger);
    };
    _freeSync = Bass.ChannelSetSync(_managedStream.GetNativeStreamHandle(), SyncFlags.Free, 0, _freeProcedure);
  }

  /// <summary>
  /// Stops watching before the session stops the output itself.
  /// </summary>
  public void EndPlayback()
  {
    if (_freeSync != 0)
    {
      Bass.ChannelRemoveSync(_managedStream.GetNativeStreamHandle(), _freeSync);
      _freeSync = 0;
    }
  }
}
