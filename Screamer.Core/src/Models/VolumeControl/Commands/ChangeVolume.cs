using CommunityToolkit.Diagnostics;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Models.VolumeControl.Commands
{
    /// <summary>
    /// Command carrying a relative volume change; unlike SetVolume there is no range check, so
    /// negative or large deltas are accepted.
    /// </summary>
    public class ChangeVolume : ICommand
    {
        /// <summary>
        /// Ten percent of the 0 to 1 volume scale used by SetVolume.
        /// </summary>
        public const double DefaultDelta = 0.10;

        private readonly double _delta;

        public ChangeVolume(double delta)
        {
            _delta = delta;
        }

        public double Delta => _delta;
    }
}
