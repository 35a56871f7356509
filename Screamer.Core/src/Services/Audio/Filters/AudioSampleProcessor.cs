/*
 * Runs each block of float samples in place through a fixed chain: a compressor, then a stereo
 * separation filter. It also keeps both filters in step with the user's audio settings. Settings
 * are pushed once at construction and again on every update from the settings source, and the
 * subscription is held until disposal.
 */
using System;
using System.Reactive.Disposables;
using Screamer.Core.Configuration.Settings;
using Screamer.Core.Configuration.Settings.User;
using Screamer.Core.Services.Settings;

namespace Screamer.Core.Services.Audio.Filters
{
    public class AudioSampleProcessor : IAudioSampleProcessor, IDisposable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly IAudioFilter[] _sampleProcessors;

        private bool _isDisposed;

        public AudioSampleProcessor(ISettings<UserSettings> userSettings)
        {
            // Order matters here, because the stereo stage mixes samples that the compressor has
            // already shaped.
            _sampleProcessors = new IAudioFilter[] { new Compressor(), new StereoSeparation() };
            SetAudioSettings(userSettings.Value.Audio);
            // The subscription is kept in the composite so that Dispose stops any further settings
            // pushes.
            _disposables.Add(userSettings.WhenUpdated.Subscribe(update => SetAudioSettings(update.Value.Audio)));
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                _disposables.Dispose();
            }

            _isDisposed = true;
        }

        /// <summary>
        /// Each filter rewrites only the first length entries of data, and each one sees the output
        /// of the filter before it.
        /// </summary>
        public void ProcessAudio(float[] data, int length)
        {
            for (var i = 0; i < _sampleProcessors.Length; i++)
            {
                _sampleProcessors[i].Process(data, length);
            }
        }

        private void SetAudioSettings(AudioSettings audio)
        {
            foreach (var filter in _sampleProcessors)
            {
                filter.ApplySettings(audio);
            }
        }
    }
}
