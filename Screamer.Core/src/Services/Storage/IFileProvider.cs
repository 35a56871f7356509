/*
 * Returns file references by filename, with a separate lookup for log files.
 */
namespace Screamer.Core.Services.Storage;

public interface IFileProvider
{
  IFileReference GetFileReference(string filename);

  IFileReference GetLogFileReference(string filename);
}
