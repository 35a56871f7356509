/*
 * Contract for scheduling or cancelling a timed stop, and for reading the time at which the stop
 * is scheduled.
 */
using System;

namespace Screamer.Windows.Core.ApplicationModels;

public interface IAutostopModel
{
    public DateTime StopAtTime { get; }

    public void CancelAutostop();

    public void SetAutostop(TimeSpan duration);
}
