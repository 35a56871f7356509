/*
 * Contract for audio control: listing and switching output devices, volume and mute globally or
 * per stream context, a compressor toggle, stereo separation, and an update stream.
 */
using Screamer.Core.Models;
using Screamer.Core.Services.Audio;
using Screamer.Core.Services.Dispatcher.MessageTypes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Screamer.Core.ApplicationModels
{
    public interface IAudioModel
    {
        IReadOnlyList<AudioDevice> Devices { get; }

        IReadOnlyList<AudioDeviceMenuItem> DeviceMenuItems { get; }

        bool CompressorEnabled { get; }

        bool IsInitialized { get; }

        float StereoSeparation { get; }

        IObservable<IEvent> WhenUpdated { get; }

        /// <summary>
        /// ChangeVolume shifts the level by delta and returns a double, while SetVolume takes an
        /// absolute level; each has an overload with an explicit StreamContext.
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
    }
}
