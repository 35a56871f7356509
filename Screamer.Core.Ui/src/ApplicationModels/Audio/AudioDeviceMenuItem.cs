/*
 * Turns one audio output device into a menu entry whose label and checked state are fixed when it
 * is built; choosing it asks the audio model to switch output to that device's Id.
 */
using Screamer.Core.Services.Audio;

namespace Screamer.Core.Ui.ApplicationModels.Audio
{
    public record AudioDeviceMenuItem
    {
        private readonly IAudioModel _audioModel;

        private readonly AudioDevice _audioDevice;

        public AudioDeviceMenuItem(IAudioModel audioModel, AudioDevice audioDevice, bool selected)
        {
            _audioModel = audioModel;
            _audioDevice = audioDevice;
            Header = audioDevice.Name;
            IsChecked = selected;
        }

        public string Header { get; }

        public bool IsChecked { get; }

        /// <summary>
        /// IsChecked is get-only and stays the same here, so showing the new selection needs new
        /// items.
        /// </summary>
        public void Select() => _audioModel.SwitchOutputDevice(_audioDevice.Id);
    }
}
