using ManagedBass;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Screamer.Core.Services.Audio.Filters;
using System;
using System.Runtime.InteropServices;

internal sealed partial class AudioStreamProcessor
{
  private readonly StreamProcedure _streamProcedure;
  private readonly ILogger _logger;
  private float[]? _samples;

  public AudioStreamProcessor(
    IServiceProvider serviceProvider,
    PlaybackSession managedStream
  )
  {
    _logger = serviceProvider.GetRequiredService<ILogger<AudioStreamProcessor>>();

    var audioSampleProcessor =
      serviceProvider.GetRequiredService<IAudioSampleProcessor>();
    // The buffer is reused between callbacks and grows only when a larger block arrives; e.g. 4096
    // bytes give 1024 float samples.
    _streamProcedure = (handle, buffer, length, user) => {
      var sampleCount = length / sizeof(float);
      if (_samples is null || _samples.Length < sampleCount)
      {
        _samples = new float[sampleCount];
      }

      var result = Bass.ChannelGetData(managedStream.GetDecodingStreamHandle(), _samples, length);
      // On failure the error is logged and no samples are read, so none of the earlier ones are
      // played again.
      if (result == -1)
      {
        LogStreamWarning(
          _logger,
          $"{nameof(Bass.ChannelGetData)}: {Bass.LastError}"
        );
      }

      var samples = _samples.AsSpan(0, Math.Max(result, 0) / sizeof(float));
      audioSampleProcessor.ProcessAudio(_samples, samples.Length);
      Marshal.Copy(_samples, 0, buffer, samples.Length);

      // A copy is published because the shared buffer is overwritten on the next callback.
      managedStream.Samples.OnNext(samples.ToArray());

      // Reports the bytes actually read back to the native library; the end of the decoding
      // stream is handled by its end sync.
      return samples.Length * sizeof(float);
    };
  }

  [LoggerMessage(0, LogLevel.Trace, "[{Context}] {Status}")]
  private static partial void LogEventReceived(
    ILogger logger,
    string context,
    int status
  );

  [LoggerMessage(1, LogLevel.Warning, "{Message}")]
  private static partial void LogStreamWarning(
    ILogger logger,
    string message
  );

  /// <summary>
  /// Returns the stored delegate, so the native library always receives the same instance.
  /// </summary>
  public static implicit operator StreamProcedure(
    AudioStreamProcessor processor
  )
  {
    return processor._streamProcedure;
  }
}
