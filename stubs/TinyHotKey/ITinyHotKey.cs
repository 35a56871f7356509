// Stand-in for TinyHotKey's public types, written from their caller
// Screamer/src/Ui/Desktop/Services/HotKeyService.cs
// (ITinyHotKey.RegisterHotKey(Modifier.None, Key.Play / Key.MediaPlayPause / Key.MediaStop, Func<Task>),
// ITinyHotKeyRegistration.Dispose()).
namespace TinyHotKey;

/// <summary>Registers global (system-wide) hot keys.</summary>
public interface ITinyHotKey
{
    /// <summary>
    /// Registers <paramref name="key"/> with <paramref name="modifiers"/> as a global hot key; each
    /// press runs <paramref name="callback"/> on the thread pool. Dispose the result to release the key.
    /// If the system refuses the key (e.g. another program holds it), the registration is inert.
    /// </summary>
    ITinyHotKeyRegistration RegisterHotKey(Modifier modifiers, Key key, Func<Task> callback);
}

/// <summary>A registered hot key; disposing it releases the key.</summary>
public interface ITinyHotKeyRegistration : IDisposable
{
}

/// <summary>Modifier keys; the values are the Win32 MOD_* flags.</summary>
[Flags]
public enum Modifier
{
    None = 0,
    Alt = 0x1,
    Control = 0x2,
    Shift = 0x4,
    Windows = 0x8,
}

/// <summary>Keys the callers register; the values are the Win32 virtual-key codes.</summary>
public enum Key
{
    MediaStop = 0xB2,
    MediaPlayPause = 0xB3,
    Play = 0xFA,
}
