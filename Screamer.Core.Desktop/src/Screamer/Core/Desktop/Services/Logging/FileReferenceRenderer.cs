using System.IO;
using System.Text;
using System.Threading.Tasks;

using Screamer.Core.Services.Storage;

using TinyLogger;

namespace Screamer.Core.Desktop.Services.Logging
{
    /// <summary>
    /// This class allows writing log entries to an <see cref="IFileReference"/>.
    /// </summary>
    /// <seealso cref="TinyLogger.ILogRenderer" />
    public class FileReferenceRenderer : ILogRenderer
    {
        private readonly IFileReference fileReference;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileReferenceRenderer" /> class.
        /// </summary>
        /// <param name="fileReference">The file reference used to write to log.</param>
        public FileReferenceRenderer(IFileReference fileReference)
        {
            this.fileReference = fileReference;
        }
        /// <summary>
        /// Each render writes straight to the file, so there is nothing buffered to flush.
        /// </summary>
        public Task Flush() => Task.CompletedTask;

        public Task Render(TokenizedMessage message) => fileReference.AppendDataAsync(async stream =>
        {
            // UTF-8 without a byte order mark, so appending never inserts a BOM mid-file; invalid
            // characters throw instead of being replaced. The final true leaves the stream open
            // for AppendDataAsync to own and dispose.
            using var writer = new StreamWriter(stream, new UTF8Encoding(false, true), 1024, true);
            // The token list is rented and must be returned, so the lease is disposed when
            // rendering ends.
            using var lease = message.RentMessageTokenList();
            for (var i = 0; i < lease.Value.Count; ++i)
            {
                var token = lease.Value[i];

                await (writer.WriteAsync(token.ToString()).ConfigureAwait(false));
            }
        });
    }
}
