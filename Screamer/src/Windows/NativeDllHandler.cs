/*
 * Copies three native DLLs embedded as app resources into the folder behind a file provider, then
 * adds that folder to the process's DLL search path with SetDllDirectory. PrepareDllsForUse starts
 * the work once as a background task. Callers can await PreparationTask, which gives
 * SafeTask.CompletedTask when preparation was never started. VerifyFileAsync rewrites a file only
 * when it is missing or its bytes differ from the resource.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Screamer.Core.Desktop.Services.Storage;
using Screamer.Core.Services.System;
using Screamer.Core.Services.Tasks;
using Screamer.Core.Services.Storage;
using static System.Linq.Enumerable;


namespace Screamer.Windows
{
    public static class NativeDllHandler
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool SetDllDirectory(string lpPathName);

        private static Task preparationTask;

        public static Task PreparationTask => preparationTask ?? SafeTask.CompletedTask;

        public static void PrepareDllsForUse(PhysicalFileProvider fileProvider)
        {
            // Only the first call starts work; later calls return at once, even when they pass a
            // different provider.
            if (preparationTask != null) { return; }
            preparationTask = SafeTask.Run(async () =>
            {
                using (new TraceLogger())
                {
                    var resources = new[]
                    {
                        "bass.dll", "bass_aac.dll", "basswma.dll"
                    }.Select(resource => (name: resource, bytes: App.GetResourceBytes(resource)));

                    // The files are checked concurrently, and the directory is set only after all
                    // of them succeed, so a failure in any one skips SetDllDirectory.
                    await Task.WhenAll(resources.Select(async x =>
                    {
                        await VerifyFileAsync(fileProvider.GetFileReference(x.name), x.bytes);
                    }));

                    // DLLs loaded later by name are then also searched for in this folder.
                    SetDllDirectory(fileProvider.PhysicalPath);
                }
            });
        }



        private static async Task VerifyFileAsync(IFileReference file, byte[] resourceBytes)
        {
            if (resourceBytes == null) { throw new ArgumentNullException(nameof(resourceBytes)); }

            try
            {
                if (file.Exists())
                {
                    var bytes = await file.ReadBytesAsync();
                    if (resourceBytes.SequenceEqual(bytes))
                    {
                        return;
                    }
                }

                // Reached when the file is missing or its contents differ from the embedded bytes.
                await file.WriteBytesAsync(resourceBytes);
            }
            catch (IOException)
            {
                // An IOException is ignored while a file is still present, so the existing copy is
                // kept; it is rethrown only when no file exists.
                if (!file.Exists()) { throw; }
            }
        }
    }
}
