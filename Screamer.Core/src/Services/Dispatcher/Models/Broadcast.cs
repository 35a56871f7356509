/*
 * Broadcast scopes, InProcess or System; InProcess is the default zero value.
 */
namespace Screamer.Core.Services.Dispatcher.Models;

public enum Broadcast
{
  InProcess,
  System
}
