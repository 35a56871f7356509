/// <summary>
/// A pair of calls that mark where playback begins and where it ends.
/// </summary>
internal interface IPlaybackLifecycle
{
  void BeginPlayback();

  void EndPlayback();
}
