namespace Screamer.Core.Services.Storage;

/// <summary>
/// Gives a new reference for each request; the derived provider tells where the files are.
/// </summary>
public abstract class FileProviderBase : IFileProvider
{
	public IFileReference GetFileReference(string filename) => CreateFileReference(filename);

	public IFileReference GetLogFileReference(string filename) => CreateLogFileReference(filename);

	protected abstract IFileReference CreateFileReference(string filename);

	protected abstract IFileReference CreateLogFileReference(string filename);
}
