/*
 * Settings-updated event carrying the new value; covariant in TSettings.
 */
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Core.Services.Settings.Events;

public interface ISettingsUpdated<out TSettings> : IEvent
  where TSettings : class, new()
{
  TSettings Value { get; }
}
