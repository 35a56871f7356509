/*
 * Declares the audio operations the UI uses: reading, setting or shifting volume overall or for
 * one StreamContext, muting, toggling the compressor, stereo separation, switching the output
 * device and resetting the audio subsystem, with device lists and a WhenUpdated event stream.
 */
namespace Screamer.Core.Ui.ApplicationModels.Audio
{
  using global::System;
  using global::System.Collections.Generic;
  using global::System.Threading.Tasks;

  using Screamer.Core.Models;
  using Screamer.Core.Services.Audio;
  using Screamer.Core.Services.Dispatcher.MessageTypes;

  public interface IAudioModel
  {
    #region Public Methods

    /// <summary>
    /// ChangeVolume and SetVolume each come in two forms, with and without an explicit
    /// StreamContext.
    /// </summary>
    double ChangeVolume(double delta);

    double ChangeVolume(StreamContext context, double delta);

    double GetVolume(StreamContext context = null);

    bool IsMuted(StreamContext context = null);

    Task ResetAudioSubsystem();

    void SetStereoSeparation(float separation);

    void SetVolume(double volume);

    void SetVolume(StreamContext context, double volume);

    Task SwitchOutputDevice(string deviceId);

    bool ToggleCompressor();

    bool ToggleMute(StreamContext context = null);

    #endregion

    #region Public Properties

    IReadOnlyList<AudioDevice> Devices { get; }

    IReadOnlyList<AudioDeviceMenuItem> DeviceMenuItems { get; }

    bool CompressorEnabled { get; }

    bool IsInitialized { get; }

    float StereoSeparation { get; }

    IObservable<IEvent> WhenUpdated { get; }

    #endregion
  }
}
