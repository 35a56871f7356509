/*
 * Describes a tab's view model: its shown name, its icon and the Tab it stands for.
 */
using Screamer.Core.Ui.ApplicationModels.Tabs;

namespace Screamer.Ui.Desktop.Views.Tabs;

public interface ITabViewModel
{
    string DisplayName { get; }

    string Icon { get; }

    Tab Tab { get; }
}
