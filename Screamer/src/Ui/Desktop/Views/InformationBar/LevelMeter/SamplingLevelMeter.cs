using System;
using System.Threading;
using Screamer.Core.Ui.ApplicationModels;

namespace Screamer.Ui.Desktop.Views.InformationBar.LevelMeter;

/// <summary>
/// Reads the levels of the latest stream at the model's refresh rate and hands them on, left then
/// right, until disposed.
/// </summary>
public sealed class SamplingLevelMeter(ILevelMeterModel model, Action<float[]> onLevels) : IDisposable
{
    private float[] levels = new float[2];
    private Timer? timer;

    public void Start()
    {
        var period = TimeSpan.FromSeconds(1.0 / Math.Max(1, model.VisualizationFrequency));
        timer = new Timer(_ => Sample(), null, TimeSpan.Zero, period);
    }

    public void Dispose()
    {
        Interlocked.Exchange(ref timer, null)?.Dispose();
    }

    private void Sample()
    {
        if (timer is not null && model.GetCurrentLevels(ref levels) && levels.Length >= 2)
        {
            onLevels((float[])levels.Clone());
        }
    }
}
