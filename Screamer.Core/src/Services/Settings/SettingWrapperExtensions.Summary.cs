using Microsoft.Extensions.DependencyInjection;

namespace Screamer.Core.Services.Settings;

/// <summary>
/// Container for extension methods on settings wrappers.
/// </summary>
public static partial class SettingWrapperExtensions
{
}
