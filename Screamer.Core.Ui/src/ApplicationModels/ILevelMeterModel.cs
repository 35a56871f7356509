/*
 * Level meter readings into a caller's float array, overall or per StreamContext, plus
 * visualization state and update events.
 */
namespace Screamer.Core.Ui.ApplicationModels
{
  using global::System;

  using Screamer.Core.Models;
  using Screamer.Core.Services.Dispatcher.MessageTypes;

  public interface ILevelMeterModel
  {
    #region Public Methods

    /// <summary>
    /// levels is passed by ref, so an implementation may swap in a new array as well as fill the
    /// given one.
    /// </summary>
    bool GetCurrentLevels(ref float[] levels);

    bool GetCurrentLevels(StreamContext context, ref float[] levels);

    #endregion

    #region Public Properties

    bool VisualizationActive { get; }

    int VisualizationFrequency { get; }

    IObservable<IEvent> WhenUpdated { get; }

    #endregion
  }
}
