/*
 * Contract for reading audio levels, for the default stream or for a given StreamContext, into a
 * caller-supplied float array, with an event stream that signals updates.
 */
using System;
using Screamer.Core.Models;
using Screamer.Core.Services.Dispatcher.MessageTypes;

namespace Screamer.Windows.Core.ApplicationModels;

public interface ILevelMeterModel
{
    public bool VisualizationActive { get; }

    public int VisualizationFrequency { get; }

    public IObservable<IEvent> WhenUpdated { get; }

    /// <summary>
    /// The array is passed by ref, so an implementation may replace the caller's array rather than
    /// only fill it.
    /// </summary>
    public bool GetCurrentLevels(ref float[] levels);

    public bool GetCurrentLevels(StreamContext context, ref float[] levels);
}
