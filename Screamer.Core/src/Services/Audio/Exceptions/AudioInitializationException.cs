using System;

namespace Screamer.Core.Services.Audio.Exceptions
{
    [Serializable]
    public class AudioInitializationException : Exception
    {
        private AudioInitializationError _error;

        public AudioInitializationException()
        {
        }

        public AudioInitializationException(string message) : base(message)
        {
        }

        public AudioInitializationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Critical is derived from Error on every read, so setting the error later changes the
        /// result; an unset error reads as Unknown, which counts as critical.
        /// </summary>
        public bool Critical => IsCritical(Error);

        public AudioInitializationError Error => _error;

        private void SetError(AudioInitializationError error)
        {
            _error = error;
        }

        /// <summary>
        /// Returns the same instance so callers can write "throw new
        /// AudioInitializationException(msg).WithError(e)".
        /// </summary>
        public AudioInitializationException WithError(AudioInitializationError error)
        {
            SetError(error);
            return this;
        }

        /// <summary>
        /// Only Unknown and NativeLibrary are critical; every other error value is treated as
        /// recoverable.
        /// </summary>
        private static bool IsCritical(AudioInitializationError error)
        {
            if (error == AudioInitializationError.Unknown || error == AudioInitializationError.NativeLibrary)
            {
                return true;
            }

            return false;
        }
    }
}
