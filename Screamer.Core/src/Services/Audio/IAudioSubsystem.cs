/*
 * Audio subsystem contract: asynchronous Initialize, an IsInitialized flag, listing AudioDevice
 * entries, and Reset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Screamer.Core.Services.Audio;

public interface IAudioSubsystem
{
  bool IsInitialized { get; }

  Task Initialize();

  IReadOnlyList<AudioDevice> GetDevices();

  void Reset();
}
