/*
 * Extends a tab view model with a callback that passes it its new visibility.
 */
namespace Screamer.Ui.Desktop.Views.Tabs;

public interface ITabViewModelWithEvents : ITabViewModel
{
    void VisibilityChanged(bool visible);
}
