/*
 * Holds settings in memory only: Modify runs the action directly on the held instance, ReadAsync
 * returns that same instance, Write does nothing and persistChanges is ignored. WhenUpdated is an
 * empty observable that completes at once, so subscribers never receive updates.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Screamer.Core.Services.Settings;
using Screamer.Core.Services.Settings.Events;

namespace Screamer.Core.Ui.Services.Settings;

public class DesignerSettings<TSettingsType> : ISettings<TSettingsType>
    where TSettingsType : class, new()
{
    private readonly TSettingsType _values;

    private readonly IObservable<ISettingsUpdated<TSettingsType>> _whenUpdated =
        Observable.Empty<ISettingsUpdated<TSettingsType>>();

    public DesignerSettings()
        : this(new TSettingsType())
    { }

    public DesignerSettings(TSettingsType values)
    {
        _values = values;
    }

    public TSettingsType Value => _values;

    public IObservable<ISettingsUpdated<TSettingsType>> WhenUpdated => _whenUpdated;

    public void Modify(Action<TSettingsType> action)
    {
        action(Value);
    }

    public void Modify(Action<TSettingsType> action, bool persistChanges)
    {
        action(Value);
    }

    public Task<TSettingsType> ReadAsync()
    {
        return Task.FromResult(Value);
    }

    public void Write()
    { }
}
