/*
 * Creates StreamContext instances from a Station, lists them, exposes the latest one and disposes
 * all of them.
 */
using System.Collections.Generic;

namespace Screamer.Core.Models
{
  public interface IStreamContextFactory
  {
    IReadOnlyList<StreamContext> Contexts { get; }

    StreamContext Latest { get; }

    StreamContext Create(Station station);

    void DisposeAll();
  }
}
