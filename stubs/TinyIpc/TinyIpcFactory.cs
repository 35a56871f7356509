// Stand-in for TinyIpc's DI factory types, written from their caller
// Screamer/src/Ui/Desktop/Services/InterProcess/InterProcessMessageHub.cs
// (ITinyIpcFactory.CreateInstance(), ITinyIpcInstance.MessageBus, ITinyIpcInstance.Dispose()).
using TinyIpc.Messaging;

namespace TinyIpc.DependencyInjection;

/// <summary>Creates bus instances on one channel.</summary>
public interface ITinyIpcFactory
{
    ITinyIpcInstance CreateInstance();
}

/// <summary>One bus instance; disposing it stops receiving.</summary>
public interface ITinyIpcInstance : IDisposable
{
    ITinyMessageBus MessageBus { get; }
}

/// <summary>
/// Factory for a fixed channel name, e.g. registered as
/// <c>services.AddSingleton&lt;ITinyIpcFactory&gt;(new TinyIpcFactory("screamer-ipc"))</c>.
/// </summary>
public sealed class TinyIpcFactory : ITinyIpcFactory
{
    private readonly string channelName;

    public TinyIpcFactory(string channelName)
    {
        if (string.IsNullOrWhiteSpace(channelName))
        {
            throw new ArgumentException("A channel name is required.", nameof(channelName));
        }

        this.channelName = channelName;
    }

    public ITinyIpcInstance CreateInstance() => new Instance(new TinyMessageBus(channelName));

    private sealed class Instance(TinyMessageBus bus) : ITinyIpcInstance
    {
        public ITinyMessageBus MessageBus => bus;

        public void Dispose() => bus.Dispose();
    }
}
