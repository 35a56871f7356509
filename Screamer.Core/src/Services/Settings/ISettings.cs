using Screamer.Core.Services.Settings.Events;
using System;
using System.Threading.Tasks;

namespace Screamer.Core.Services.Settings;

/// <summary>
/// Typed settings store; TSettings needs a parameterless constructor so defaults exist when nothing
/// is stored. Modify without the flag persists changes.
/// </summary>
public interface ISettings<TSettings>
  where TSettings : class, new()
{
  /// <summary>
  /// Gets settings.
  /// </summary>
  TSettings Value { get; }

  /// <summary>
  /// Observes updated settings.
  /// </summary>
  IObservable<ISettingsUpdated<TSettings>> WhenUpdated { get; }

  /// <summary>
  /// Modifies and stores the settings.
  /// </summary>
  void Modify(Action<TSettings> action);

  /// <summary>
  /// Modifies the settings and optionally storse the changes.
  /// </summary>
  void Modify(Action<TSettings> action, bool persistChanges);

  /// <summary>
  /// Reads and returns settings from persistent storage.
  /// </summary>
  Task<TSettings> ReadAsync();

  /// <summary>
  /// Saves the settings.
  /// </summary>
  void Write();
}
