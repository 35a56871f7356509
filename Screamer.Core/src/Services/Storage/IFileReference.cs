using System;
using System.IO;
using System.Threading.Tasks;

namespace Screamer.Core.Services.Storage;

/// <summary>
/// Represents a file reference. BE SURE TO DISPOSE THIS REFERENCE!
/// </summary>
public interface IFileReference : IDisposable
{
  string Filename { get; }

  /// <summary>
  /// Tells whether the file is present; the reference itself exists either way.
  /// </summary>
  bool Exists();

  Task<T> ReadDataAsync<T>(Func<Stream, Task<T>> process);

  Task WriteDataAsync(Func<Stream, Task> process);

  Task AppendDataAsync(Func<Stream, Task> process);
}
