/*
 * Holds usage counters that System.Text.Json reads and writes. Both serializer callbacks run Fix,
 * which passes each numeric counter through Limit with bounds from 0 to its type's maximum.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Screamer.Core.Services.Statistics;

public class Statistics: IJsonOnDeserialized, IJsonOnSerializing
{
    /// <summary>
    /// The serializer calls this constructor before setting properties, so these defaults stay only
    /// when the JSON lacks the values.
    /// </summary>
    public Statistics()
    {
        FirstStarted = DateTime.UtcNow;
        LastStartups = new List<DateTime>();
    }

    public int ApplicationStartups { get; set; }

    public DateTime FirstStarted { get; set; }

    public IReadOnlyList<DateTime> LastStartups { get; set; }

    public double RunningTime { get; set; }

    public double PlayTime { get; set; }

    public double PlayTimeSinceStart { get; set; }

    public long DownloadedBytes { get; set; }

    public long DownloadedBytesSinceStart { get; set; }

    public void OnDeserialized() =>
        Fix();

    public void OnSerializing() =>
        Fix();

    /// <summary>
    /// FirstStarted and LastStartups are left unchanged.
    /// </summary>
    private void Fix()
    {
        ApplicationStartups = ApplicationStartups.Limit(0, int.MaxValue);
        RunningTime = RunningTime.Limit(0, double.MaxValue);
        PlayTime = PlayTime.Limit(0, double.MaxValue);
        PlayTimeSinceStart = PlayTimeSinceStart.Limit(0, double.MaxValue);
        DownloadedBytes = DownloadedBytes.Limit(0, long.MaxValue);
        DownloadedBytesSinceStart = DownloadedBytesSinceStart.Limit(0, long.MaxValue);
    }
}
