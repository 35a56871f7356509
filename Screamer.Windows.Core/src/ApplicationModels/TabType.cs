/*
 * Enumerates the kinds of tab; Unknown is explicitly zero, so it is the enum's default value.
 */
namespace Screamer.Windows.Core.ApplicationModels;

public enum TabType
{
    Unknown = 0,
    About,
    AddStation,
    EditStation,
    Licenses,
    Log,
    Settings,
    Stations,
    Welcome
}
