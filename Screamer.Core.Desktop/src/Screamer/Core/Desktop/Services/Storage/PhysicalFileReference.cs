/*
 * Backs FileReferenceBase with a file on local disk. Filename goes straight to System.IO.File, so
 * relative names resolve against the current directory.
 */
using System.IO;

using Microsoft.Extensions.Logging;

using Screamer.Core.Services.Storage;

namespace Screamer.Core.Desktop.Services.Storage
{
	public class PhysicalFileReference : FileReferenceBase
	{
		public PhysicalFileReference(string filename, ILogger logger) : base(filename, logger)
		{
		}

		public override bool Exists() => File.Exists(Filename);

		protected override Stream OpenFile(FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
		{
			return File.Open(Filename, fileMode, fileAccess, fileShare);
		}
	}
}
