/*
 * Wraps a settings instance as an event, storing the constructor's reference and returning that
 * same reference from Value.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Settings.Events
{
    public class SettingsUpdated<TSettings> : ISettingsUpdated<TSettings>, IEvent where TSettings : class, new()
    {
        private readonly TSettings _value;

        /// <summary>
        /// No null check is made, so a null value is stored and later returned.
        /// </summary>
        public SettingsUpdated(TSettings value)
        {
            _value = value;
        }
        public TSettings Value
        {
            get { return _value; }
        }
    }
}
