/*
 * Causes of audio initialization failure; Unknown is the default zero value.
 */
namespace Screamer.Core.Services.Audio.Exceptions;

public enum AudioInitializationError
{
  Unknown,
  DeviceBusy,
  DeviceDriver,
  DeviceInvalid,
  DirectX,
  NativeLibrary,
  NoOutputDevice,
  OutOfMemory
}
