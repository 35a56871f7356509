using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Models.VolumeControl.Commands
{
    /// <summary>
    /// Command carrying an absolute volume; the constructor accepts only values from 0 to 1
    /// inclusive, so 1.5 throws ArgumentOutOfRangeException.
    /// </summary>
    public class SetVolume : ICommand
    {
        private readonly double _volume;

        public SetVolume(double volume)
        {
            Guard.IsBetweenOrEqualTo(volume, 0D, 1D, nameof(volume));

            _volume = volume;
        }

        public double Volume => _volume;
    }
}
