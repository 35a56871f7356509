/*
 * Exposes the settings of a derived type as settings of its base type by forwarding every call to
 * the inner provider.
 */
using System;
using System.Threading.Tasks;
using Screamer.Core.Services.Settings.Events;

namespace Screamer.Core.Services.Settings;

public class SettingsWrapper<TBase, TActual>(ISettings<TActual> inner) : ISettings<TBase>
	where TBase : class, new()
	where TActual : class, TBase, new()
{
	private readonly ISettings<TActual> _inner = inner;
	public TBase Value => _inner.Value;
	public IObservable<ISettingsUpdated<TBase>> WhenUpdated => _inner.WhenUpdated;

	public void Modify(Action<TBase> action)
	{
		// `Action` is contravariant, so an action over the base type accepts the derived object
		// and this cast cannot fail.
		_inner.Modify((Action<TActual>)action);
	}

	public void Modify(Action<TBase> action, bool persistChanges)
	{
		_inner.Modify((Action<TActual>)action, persistChanges);
	}

	public async Task<TBase> ReadAsync()
	{
		return await _inner.ReadAsync();
	}

	public void Write()
	{
		_inner.Write();
	}
}
