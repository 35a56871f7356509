/*
 * Base tab record compared by value, including derived records' runtime type and members.
 */
namespace Screamer.Core.Ui.ApplicationModels.Tabs;

public record Tab(TabType TabType);
