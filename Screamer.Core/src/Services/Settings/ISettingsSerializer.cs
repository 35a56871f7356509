/*
 * Reads and writes settings objects of classes with parameterless constructors from and to
 * streams; both methods document SerializerDataException.
 */
using System.IO;
using System.Threading.Tasks;

namespace Screamer.Core.Services.Settings
{
    public interface ISettingsSerializer
    {
        /// <exception cref="SerializerDataException"/>
        Task<T> Deserialize<T>(Stream stream) where T : class, new();

        /// <exception cref="SerializerDataException"/>
        Task Serialize<T>(Stream stream, T value) where T : class, new();
    }
}
